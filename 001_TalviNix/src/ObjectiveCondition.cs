/*
 * Base for objective conditions: _Fail marks the owning PlayerObjective failed and records this
 * condition as the cause.
 */
using UnityEngine;

namespace TalviNix {
    public class ObjectiveCondition : MonoBehaviour {
        [HideInInspector]
        public PlayerObjective objective;

        protected virtual void _Fail() {
            objective.IsFailed = true;
            objective.FailCondition = this;
        }
    }
}
