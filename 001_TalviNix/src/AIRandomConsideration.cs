/*
 * Holds a random 1 or 0 for refreshTime seconds before drawing again.
 */
using UnityEngine;


namespace TalviNix
{
    public class AIRandomConsideration : MonoBehaviour, IConsideration
    {
        public float thresholdPercentage;
        public float refreshTime;
        public float weight = 1.0f;

        private float _currentScore = 0.0f;
        private float _lastScoreTime = 0.0f;

        public void Initialize(IAIContext context)
        {
        }

        public float GetUtilityScore()
        {
            if (Time.time - _lastScoreTime >= refreshTime)
            {
                _GetScore();
            }
            
            return _currentScore;
        }

        void _GetScore()
        {
            _lastScoreTime = Time.time;
            // The integer overload of Random.Range excludes its maximum and gives 0 to 99, so a
            // thresholdPercentage of 30 scores 1 on 30 of the 100 outcomes. Until refreshTime has
            // first passed, no draw happens and the score stays 0.
            float r = Random.Range(0, 100);
            _currentScore = (r < thresholdPercentage) ? 1 : 0;
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
