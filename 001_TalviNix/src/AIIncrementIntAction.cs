/*
 * Adds incrementValue to integerProperty once, when the action begins, within optional exclusive
 * bounds.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Increments a AIIntProperty
    /// </summary>
    public class AIIncrementIntAction : AIAction
    {
        public AIIntProperty integerProperty;
        public int incrementValue = 0;
        public int maxOperatingValue = 0;
        public int minOperatingValue = 0;

        public override void Begin()
        {
            base.Begin();
            var newValue = integerProperty.Value + incrementValue;

            // Equal bounds disable the limits. Otherwise a positive increment is kept only if the
            // result is below maxOperatingValue, and any other increment only if it is above
            // minOperatingValue. With max 5, a value of 4 plus 1 gives 5, which is rejected, so
            // the value stops at 4.
            if (maxOperatingValue !=minOperatingValue)
            {
                if (incrementValue > 0)
                {
                    if (newValue < maxOperatingValue)
                    {
                        integerProperty.Value = newValue;
                    }
                }
                else
                {

                    if (newValue > minOperatingValue)
                    {
                        integerProperty.Value = newValue;
                    }
                }
            }
            else
            {
                integerProperty.Value = newValue;
            }
        }
    }
}
