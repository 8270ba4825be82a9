// Stand-in for Unity's UnityEngine.AnimationClip: a clip asset without curves; only its length is kept.
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        internal float _length;

        /// <summary>Seconds.</summary>
        public float length => _length;
    }
}
