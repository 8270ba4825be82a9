// Stand-in for Unity's UnityEngine.Audio.AudioMixerSnapshot: a mixer state to move to (nothing sounds, so nothing changes).
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) { }
    }
}
