using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Works similar to Unity's AnimationEvent
    /// Attach this component to Animator and the target gameobject then
    /// OnAnimatorEvent event can receive animation events
    /// </summary>
    public class AnimatorEventReceiver : MonoBehaviour
    {
        public System.Action<string> OnAnimatorEvent;

        /// <summary>
        /// Intended as an animation event function; forwards the event string and does nothing when
        /// no handler is subscribed.
        /// </summary>
        public void AnimatorEvent(string name)
        {
            OnAnimatorEvent?.Invoke(name);
        }
    }

}
