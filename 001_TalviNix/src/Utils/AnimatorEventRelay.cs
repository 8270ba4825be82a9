/*
 * Forwards animation event names from an AnimatorEventReceiver on the same object to every
 * receiver in eventReceivers. It subscribes in Awake and unsubscribes in OnDestroy, and does so
 * only when that component exists.
 */
using UnityEngine;

namespace TalviNix.Utils
{
	public class AnimatorEventRelay : MonoBehaviour
	{
		public AnimatorEventReceiver[] eventReceivers;

		AnimatorEventReceiver myEventReceiver;
		void Awake()
		{
			myEventReceiver = GetComponent<AnimatorEventReceiver>();

            if (myEventReceiver)
            {
			    myEventReceiver.OnAnimatorEvent += AnimEvent;
            }
		}
		private void OnDestroy()
		{
            if (myEventReceiver)
            {
                myEventReceiver.OnAnimatorEvent -= AnimEvent;
            }
		}

		private void AnimEvent(string eventName)
		{
            // Events that arrive while this component is disabled are dropped, not queued.
            if (enabled)
            {
                for (int i = 0; i < eventReceivers.Length; ++i)
                {
                    eventReceivers[i].OnAnimatorEvent(eventName);
                }
            }
		}
	}
}
