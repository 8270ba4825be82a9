// Stand-in for Unity's UnityEngine.RuntimeAnimatorController: a controller asset reduced to its layer names, their behaviours, its clips, the clip its entry state plays and the clip each trigger plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<string> _layers = new List<string> { "Base Layer" };
        internal readonly List<(int layer, StateMachineBehaviour behaviour)> _behaviours = new List<(int, StateMachineBehaviour)>();
        internal AnimationClip[] _clips = new AnimationClip[0];
        // The state a trigger's transition (from any state) leads to, by its clip; the transition consumes the trigger.
        internal readonly Dictionary<int, AnimationClip> _triggerClips = new Dictionary<int, AnimationClip>();
        // The entry state's clip, played each time the animator is enabled.
        internal AnimationClip _entryClip;

        public AnimationClip[] animationClips => (AnimationClip[])_clips.Clone();
    }
}
