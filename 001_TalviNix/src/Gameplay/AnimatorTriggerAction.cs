/*
 * Fires a named trigger on an Animator. The Animator is found on the first Run, on the assigned
 * target or else this object, and cached for later Runs.
 */
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class AnimatorTriggerAction : Action
    {
        public string triggerName;

        private Animator _animator;

        public override void Run()
        {
            if (_animator == null)
            {
                if (target != null)
                {
                    _animator = target.GetComponent<Animator>();
                }
                else
                {
                    _animator = GetComponent<Animator>();
                }

                // When no Animator is found, the error is logged and the lookup is tried again on
                // the next Run.
                if (_animator == null)
                {
                    Debug.LogError("AnimatorEventAction cannot find the Animator component!");
                    return;
                }
            }

            _animator.SetTrigger(triggerName);
        }
    }
}
