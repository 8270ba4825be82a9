/*
 * Reports entry into and exit from the attack states of one animator layer as attack ids. It does
 * this by looking up each state's short-name hash in a table built from the serialized states.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace TalviNix
{
    public class MinionAttackAnimatorBehaviour : StateMachineBehaviour
    {

        public int layer;
        public AttackState[] states;

        public Action<int> OnAttackStateEnter;
        public Action<int> OnAttackStateExit;

        public Dictionary<int, AttackState> _statesMap;

        /// <summary>
        /// Must run before a state callback reaches a subscriber. A later entry with the same name
        /// replaces an earlier one.
        /// </summary>
        public void Initialize()
        {
            this._statesMap = new Dictionary<int, AttackState>();
            for (int i = 0; i < this.states.Length; i++)
            {
                this._statesMap[Animator.StringToHash(this.states[i].name)] = this.states[i];
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // States on other layers and names missing from the table are ignored, and so is
            // everything when nobody is subscribed.
            if (this.OnAttackStateEnter != null && layerIndex == this.layer)
            {
                AttackState attackState = null;
                if (this._statesMap.TryGetValue(stateInfo.shortNameHash, out attackState))
                {
                    this.OnAttackStateEnter(attackState.id);
                }
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (this.OnAttackStateExit != null && layerIndex == this.layer)
            {
                AttackState attackState = null;
                if (this._statesMap.TryGetValue(stateInfo.shortNameHash, out attackState))
                {
                    this.OnAttackStateExit(attackState.id);
                }
            }
        }

        [Serializable]
        public class AttackState
        {
            public string name;
            public int id;
        }
    }
}
