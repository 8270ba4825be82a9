/*
 * Flying-minion geometry that plays the Grab animation and forwards the MinionGrab animator event
 * to its actor.
 */
using UnityEngine;

namespace TalviNix
{
    public class FortressFlyingMinionGeometry : MinionGeometry
    {
        AnimatorEventReceiver _evReceiver;

        public Transform fxBulbOrigin;

        protected override void Awake()
        {
            base.Awake();

            _evReceiver = minionAnimator.GetComponent<AnimatorEventReceiver>();
            // If the animator has no event receiver, no grab events are forwarded.
            if (_evReceiver != null)
            {
                _evReceiver.OnAnimatorEvent += _OnAnimEvent;
            }
        }

        public void PlayGrabAnimation()
        {
            minionAnimator.SetTrigger("Grab");
        }

        /// <summary>
        /// Only MinionGrab is handled; other animator events are ignored.
        /// </summary>
        void _OnAnimEvent(string evName)
        {
            if (evName.Equals("MinionGrab"))
            {
                ((FortressFlyingMinionActor)TargetObject).OnAnimGrabMinion();
            }
        }
    }
}
