// Stand-in for Unity's UnityEngine.AudioClip: a sound asset without samples (its length is 0 unless the stand-in was told otherwise).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal float _length;
        internal int _frequency = 44100;

        /// <summary>Seconds.</summary>
        public float length => _length;
    }
}
