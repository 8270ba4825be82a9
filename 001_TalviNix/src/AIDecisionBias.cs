/*
 * Applies a set of bias values to the listed decisions and restores their normal bias on Revert;
 * the _applied flag turns repeated Apply or Revert calls into no-ops.
 */
using System;

namespace TalviNix
{
    public class AIDecisionBias : UnityEngine.MonoBehaviour
    {
        [Serializable]
        public class DecisionBias
        {
            public AIDecision decision;
            public float bias;
        }

        public DecisionBias[] decisions;

        private bool _applied;

        public void Apply()
        {
            if (_applied)
            {
                return;
            }

            for (int i = 0, j = decisions.Length; i < j; i++)
            {
                // AddBias replaces each decision's bias. If two bias sets touch one decision, the
                // later Apply wins, and reverting either set restores normalBias.
                decisions[i].decision.AddBias(decisions[i].bias);
            }

            _applied = true;
        }

        public void Revert()
        {
            if (!_applied)
            {
                return;
            }

            for (int i = 0, j = decisions.Length; i < j; i++)
            {
                decisions[i].decision.RemoveBias();
            }

            _applied = false;
        }

    }
}
