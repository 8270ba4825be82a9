// Stand-in for Unity's UnityEngine.AnimationClip: a clip asset without curves; its length and its animation events (time, function, string parameter) are kept.
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        internal float _length;
        internal (float time, string function, string parameter)[] _events = new (float, string, string)[0];

        /// <summary>Seconds.</summary>
        public float length => _length;
    }
}
