using System;
using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// A curve authored over 0..1 and read over rangeMin..rangeMax: GetValue maps the input into
    /// the range and evaluates the curve there.
    /// </summary>
    [Serializable]
    public class RangeCurve
    {
        public float rangeMin;
        public float rangeMax = 1.0f;
        public AnimationCurve curve;

        /// <summary>
        /// An empty range reads the curve at 0; inputs outside the range read the curve beyond
        /// 0..1, which it clamps by its own wrap mode.
        /// </summary>
        public float GetValue(float value)
        {
            float t = rangeMax != rangeMin ? (value - rangeMin) / (rangeMax - rangeMin) : 0.0f;
            return curve.Evaluate(t);
        }
    }
}
