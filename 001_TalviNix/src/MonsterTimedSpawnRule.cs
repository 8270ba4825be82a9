/*
 * Timed spawn rule that waits a random time between minTime and maxTime, then rolls against
 * probability and starts a new wait.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "MonsterTimedSpawnRule", menuName = "TalviNix/Config/Monsters/TimedSpawnRule")]
    public class MonsterTimedSpawnRule : MonsterDynamicSpawnRule
    {
        public float minTime = 60;
        public float maxTime = 120;

        private float _startTime;
        private float _curWaitTime;

        public override void Initialize()
        {
            _MarkTime();
        }

        public override bool Evaluate()
        {
            float curTime = Time.time;
            // A start time of zero is treated as unset and marks a fresh wait, which covers
            // Evaluate being called before Initialize.
            if(_startTime == 0)
            {
                _MarkTime();
            }

            if ((curTime - _startTime) >= _curWaitTime)
            {
                _MarkTime();
                // Range(0, 100) on ints gives 0 to 99, so a probability of 100 always passes and 0
                // never does.
                return (UnityEngine.Random.Range(0, 100) < probability);
            }
            return false;
        }

        private void _MarkTime()
        {
            _startTime = Time.time;
            _curWaitTime = UnityEngine.Random.Range(minTime, maxTime);
        }
    }
}
