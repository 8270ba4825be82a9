// Stand-in for Unity's UnityEngine.RuntimeAnimatorController: a controller asset reduced to its layer names, their behaviours and its clips.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<string> _layers = new List<string> { "Base Layer" };
        internal readonly List<(int layer, StateMachineBehaviour behaviour)> _behaviours = new List<(int, StateMachineBehaviour)>();
        internal AnimationClip[] _clips = new AnimationClip[0];

        public AnimationClip[] animationClips => (AnimationClip[])_clips.Clone();
    }
}
