// Stand-in for Unity's UnityEngine.RuntimeAnimatorController: a controller asset reduced to its layer names, their behaviours, its clips and
// the states a trigger parameter plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<string> _layers = new List<string> { "Base Layer" };
        internal readonly List<(int layer, StateMachineBehaviour behaviour)> _behaviours = new List<(int, StateMachineBehaviour)>();
        internal AnimationClip[] _clips = new AnimationClip[0];
        /// <summary>A state (named as its clip) that a layer plays once when the trigger (or bool) parameter is set, then the exit state.</summary>
        internal readonly List<(int layer, int parameter, AnimationClip clip, string exitState)> _states = new List<(int, int, AnimationClip, string)>();

        public AnimationClip[] animationClips => (AnimationClip[])_clips.Clone();
    }
}
