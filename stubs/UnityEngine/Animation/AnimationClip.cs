// Stand-in for Unity's UnityEngine.AnimationClip: a clip asset without curves; its length and its events are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        internal float _length;
        /// <summary>At a time of the clip, a message (with its string argument) to the playing animator's object.</summary>
        internal readonly List<(float time, string function, string parameter)> _events = new List<(float, string, string)>();

        /// <summary>Seconds.</summary>
        public float length => _length;
    }
}
