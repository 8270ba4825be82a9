/*
 * Scores 1 once at the end of each wait and 0 in between; the length of each wait is drawn from
 * the time range, and every trigger draws a fresh one.
 */
using UnityEngine;
using TalviNix.Types;

namespace TalviNix
{
    public class AIRandomTimeConsideration : MonoBehaviour, IConsideration
    {
        [FloatRange(0.01f, 100.0f)]
        public RangedFloat time;
        public float weight = 1.0f;

        /// <summary>
        /// With triggerOnInit set, the wait starts at 0 and the first score is 1; otherwise
        /// Initialize starts a random wait first.
        /// </summary>
        public bool triggerOnInit = true;
        
        private float _lastScoreTime = 0.0f;
        private float _currentWaitTime = 0.0f;

        public void Initialize(IAIContext context)
        {
            if (!triggerOnInit)
            {
                _SetTimer();
            }
        }

        public float GetUtilityScore()
        {
            if (Time.time - _lastScoreTime >= _currentWaitTime)
            {
                _SetTimer();
                return 1.0f;
            }

            return 0.0f;
        }

        void _SetTimer()
        {
            _lastScoreTime = Time.time;
            _currentWaitTime = time.GetRandom();
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
