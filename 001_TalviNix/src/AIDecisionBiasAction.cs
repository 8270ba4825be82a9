/*
 * Begin marks the action execute-once. Execute then applies the target bias when apply is set or
 * reverts it otherwise, and does nothing when no bias is assigned.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Applies or reverts a decision bias
    /// </summary>
    public class AIDecisionBiasAction : AIAction
    {
        public AIDecisionBias target;
        public bool apply = false;

        public override void Begin()
        {
            base.Begin();

            executeOnce = true;
        }

        public override void Execute()
        {
            base.Execute();

            if (target == null)
            {
                return;
            }

            if (apply)
            {
                target.Apply();
            }
            else
            {
                target.Revert();
            }
        }
    }
}
