/*
 * Lets code outside the animator react to state changes. Unity calls these overrides when an
 * animator state that carries this behaviour is entered or left. Each override forwards its
 * arguments to the matching delegate when one is assigned and otherwise does nothing.
 */
using System;
using UnityEngine;

namespace TalviNix.Animation
{
    public class AnimatorBehaviour : StateMachineBehaviour
    {
        public Action<Animator, AnimatorStateInfo, int> StateEnter;
        public Action<Animator, AnimatorStateInfo, int> StateExit;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (StateEnter != null)
            {
                StateEnter(animator, stateInfo, layerIndex);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (StateExit != null)
            {
                StateExit(animator, stateInfo, layerIndex);
            }
        }
    }
}
