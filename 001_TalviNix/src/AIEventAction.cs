/*
 * Invokes the configured UnityEvent as the action begins and marks the action execute-once.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix
{
    public class AIEventAction : AIAction
    {
        public UnityEvent execute;

        public override void Begin()
        {
            base.Begin();
            execute.Invoke();
            executeOnce = true;
        }
    }
}
