using UnityEngine;

namespace TalviNix.UI
{
    /// <summary>
    /// Easing equations in the time, start, change, duration form: after t of d seconds the value
    /// has gone from b by the eased share of c. Ease lists each family as In, Out, InOut and
    /// OutIn after Linear, and the families are told apart by that order.
    /// </summary>
    public static class Equations
    {
        private static float _Change(float t, float b, float c, float d, Ease ease)
        {
            float x = d > 0f ? Mathf.Clamp01(t / d) : 1f;
            return b + c * _Evaluate(x, ease);
        }

        public static void ChangeVector(out Vector3 result, float t, Vector3 b, Vector3 c, float d, Ease ease)
        {
            float k = _Change(t, 0f, 1f, d, ease);
            result = b + c * k;
        }

        public static void ChangeColor(out Color result, float t, Color b, Color c, float d, Ease ease)
        {
            float k = _Change(t, 0f, 1f, d, ease);
            result = b + c * k;
        }

        /// <summary>
        /// The eased share of the way at x in 0..1.
        /// </summary>
        private static float _Evaluate(float x, Ease ease)
        {
            if (ease == Ease.Linear)
            {
                return x;
            }

            int family = ((int)ease - 1) / 4;
            switch (((int)ease - 1) % 4)
            {
                case 0:
                    return _In(family, x);
                case 1:
                    return _Out(family, x);
                case 2:
                    return x < 0.5f ? _In(family, 2f * x) * 0.5f : 1f - _In(family, 2f - 2f * x) * 0.5f;
                default:
                    return x < 0.5f ? _Out(family, 2f * x) * 0.5f : 0.5f + _In(family, 2f * x - 1f) * 0.5f;
            }
        }

        private static float _Out(int family, float x)
        {
            return 1f - _In(family, 1f - x);
        }

        /// <summary>
        /// The In curve of a family: Quad, Cubic, Quart, Quint, Sine, Expo, Circ, Elastic, Back,
        /// Bounce.
        /// </summary>
        private static float _In(int family, float x)
        {
            switch (family)
            {
                case 0:
                    return x * x;
                case 1:
                    return x * x * x;
                case 2:
                    return x * x * x * x;
                case 3:
                    return x * x * x * x * x;
                case 4:
                    return 1f - Mathf.Cos(x * Mathf.PI * 0.5f);
                case 5:
                    return x <= 0f ? 0f : Mathf.Pow(2f, 10f * (x - 1f));
                case 6:
                    return 1f - Mathf.Sqrt(1f - x * x);
                case 7:
                    {
                        if (x <= 0f || x >= 1f)
                        {
                            return x;
                        }
                        const float period = 0.3f;
                        const float shift = period / 4f;
                        return -Mathf.Pow(2f, 10f * (x - 1f)) * Mathf.Sin((x - 1f - shift) * 2f * Mathf.PI / period);
                    }
                case 8:
                    {
                        const float overshoot = 1.70158f;
                        return x * x * ((overshoot + 1f) * x - overshoot);
                    }
                default:
                    return 1f - _BounceOut(1f - x);
            }
        }

        private static float _BounceOut(float x)
        {
            if (x < 1f / 2.75f)
            {
                return 7.5625f * x * x;
            }
            if (x < 2f / 2.75f)
            {
                x -= 1.5f / 2.75f;
                return 7.5625f * x * x + 0.75f;
            }
            if (x < 2.5f / 2.75f)
            {
                x -= 2.25f / 2.75f;
                return 7.5625f * x * x + 0.9375f;
            }
            x -= 2.625f / 2.75f;
            return 7.5625f * x * x + 0.984375f;
        }
    }
}
