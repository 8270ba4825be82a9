// Stand-in for Unity's UnityEngine.AudioSettings and AudioConfiguration: the default voice counts.
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static AudioConfiguration GetConfiguration() => new AudioConfiguration { numRealVoices = 32, numVirtualVoices = 512 };
    }

    public struct AudioConfiguration
    {
        public int numRealVoices;
        public int numVirtualVoices;
    }
}
