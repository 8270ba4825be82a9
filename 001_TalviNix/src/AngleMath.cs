namespace TalviNix
{
    public static class AngleMath
    {
        /// <summary>
        /// Clamps an angle in degrees to min..max after bringing it into -180..180, so the 350 of
        /// an euler angle counts as -10.
        /// </summary>
        public static float ClampAngle(float angle, float min, float max)
        {
            angle %= 360f;
            if (angle > 180f)
            {
                angle -= 360f;
            }
            else if (angle < -180f)
            {
                angle += 360f;
            }

            if (angle < min)
            {
                return min;
            }
            if (angle > max)
            {
                return max;
            }
            return angle;
        }
    }
}
