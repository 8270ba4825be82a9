/*
 * Routes named animation events from a sibling AnimatorEventReceiver to configured actions. Awake
 * subscribes to the receiver's event, and each incoming name is checked against every entry. Each
 * matching entry either runs or stops its action, depending on that entry's flag.
 */
using UnityEngine;

namespace TalviNix.Gameplay
{
    /// <summary>
    /// The required receiver is what lets Awake find it with GetComponent and subscribe to it.
    /// </summary>
    [RequireComponent(typeof(AnimatorEventReceiver))]
    public class AnimatorEventActionInitiator : Action
    {
        [System.Serializable]
        public struct AnimEventAction
        {
            public string eventName;
            public Action action;
            /// <summary>
            /// True calls Run on a match, false calls Stop.
            /// </summary>
            public bool defaultRunAction;
        }
        public AnimEventAction[] animatorEventActions;

        private AnimatorEventReceiver _evRec;

        private void Awake()
        {
            _evRec = GetComponent<AnimatorEventReceiver>();
            _evRec.OnAnimatorEvent += _OnAnimEvent;
        }

        private void _OnAnimEvent(string evName)
        {
            for (int i = 0; i < animatorEventActions.Length; i++)
            {
                // Every matching entry fires, so repeated names trigger several actions. The
                // comparison is exact and case-sensitive.
                if (animatorEventActions[i].eventName.Equals(evName))
                {
                    if (animatorEventActions[i].defaultRunAction)
                        animatorEventActions[i].action.Run();
                    else
                        animatorEventActions[i].action.Stop();
                }
            }
        }
    }
}
