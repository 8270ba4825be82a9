// The host's handle on the animation and audio stand-ins (not Unity API): controller assets, their trigger-played states, and clips
// of a given length with their events.
namespace UnityEngine.Hosting
{
    public static class MediaAssets
    {
        /// <summary>A controller with these layers (the first is the base layer; none given: "Base Layer" alone).</summary>
        public static RuntimeAnimatorController AnimatorController(string name, params string[] layerNames)
        {
            var controller = new RuntimeAnimatorController { name = name };
            if (layerNames != null && layerNames.Length > 0)
            {
                controller._layers.Clear();
                controller._layers.AddRange(layerNames);
            }
            return controller;
        }

        /// <summary>Puts a behaviour on a layer's state machine: each animator gets its own copy, told when the layer's state changes.</summary>
        public static void AddBehaviour(RuntimeAnimatorController controller, int layer, StateMachineBehaviour behaviour)
            => controller._behaviours.Add((layer, behaviour));

        public static void SetClips(RuntimeAnimatorController controller, params AnimationClip[] clips)
            => controller._clips = clips ?? new AnimationClip[0];

        public static AnimationClip AnimationClip(string name, float length) => new AnimationClip { name = name, _length = length };

        /// <summary>A clip whose events call that function (with no argument) at those times.</summary>
        public static AnimationClip AnimationClip(string name, float length, params (float time, string function, string parameter)[] events)
        {
            AnimationClip clip = AnimationClip(name, length);
            clip._events.AddRange(events);
            return clip;
        }

        /// <summary>
        /// The layer plays the clip's state (named as the clip) once each time the trigger (or bool) parameter is set: the
        /// trigger is consumed, the clip's events are sent to the animator's object as their time passes, and at the clip's
        /// end the layer moves to the exit state.
        /// </summary>
        public static void AddState(RuntimeAnimatorController controller, int layer, string parameter, AnimationClip clip, string exitState)
            => controller._states.Add((layer, Animator.StringToHash(parameter), clip, exitState));

        /// <summary>A sound of that many seconds: a source playing it once stops when it ends.</summary>
        public static AudioClip AudioClip(string name, float length) => new AudioClip { name = name, _length = length };
    }
}
