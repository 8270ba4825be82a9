// The host's handle on the animation and audio stand-ins (not Unity API): controller assets (the clips its entry state and its triggers play), clips of a given length with their animation events.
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

        /// <summary>A clip with animation events: each (time, function, string parameter) is sent to the animator's object when the clip passes its time.</summary>
        public static AnimationClip AnimationClip(string name, float length, params (float time, string function, string parameter)[] events)
            => new AnimationClip { name = name, _length = length, _events = events };

        /// <summary>The clip the controller's entry state plays, from the start each time an animator with it is enabled.</summary>
        public static void SetEntryClip(RuntimeAnimatorController controller, AnimationClip clip) => controller._entryClip = clip;

        /// <summary>A transition from any state on that trigger to a state playing the clip (the trigger is consumed).</summary>
        public static void AddTriggerClip(RuntimeAnimatorController controller, string trigger, AnimationClip clip)
            => controller._triggerClips[Animator.StringToHash(trigger)] = clip;
    }
}
