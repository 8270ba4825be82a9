// Stand-in for Unity's UnityEngine.AudioSource: keeps its clip and settings and whether it plays; makes no sound.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        private bool _playing;
        private bool _paused;
        private float _position;
        private float _oneShotsEnd = float.NegativeInfinity;
        private float _volume = 1f;

        public AudioClip clip { get; set; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;

        /// <summary>True from Play until Stop (or until a non-looping clip of known length ends), and while one-shots sound.</summary>
        public bool isPlaying => (_playing && !_paused) || Time.unscaledTime < _oneShotsEnd;

        /// <summary>The play position in samples of the clip.</summary>
        public int timeSamples
        {
            get => clip != null ? (int)(_position * clip._frequency) : 0;
            set => _position = clip != null && clip._frequency > 0 ? value / (float)clip._frequency : 0f;
        }

        private bool Active => enabled && _gameObject != null && _gameObject.activeInHierarchy;

        public void Play()
        {
            if (!Active)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (clip == null) return;
            _position = 0f;
            _playing = true;
            _paused = false;
        }

        /// <summary>Starts as Play does (there is no audio clock to wait for).</summary>
        public void PlayScheduled(double time) => Play();

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !Active) return;
            float end = Time.unscaledTime + clip.length / (pitch > 0f ? pitch : 1f);
            if (end > _oneShotsEnd) _oneShotsEnd = end;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _position = 0f;
            _oneShotsEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (_playing) _paused = true;
        }

        public void UnPause() => _paused = false;

        internal override void NativeOnDisable() => Stop();

        internal override void NativeUpdate()
        {
            if (!_playing || _paused || clip == null) return;
            _position += Time.unscaledDeltaTime * pitch;
            float length = clip.length;
            if (length <= 0f) return;
            if (_position < length) return;
            if (loop) _position %= length;
            else Stop();
        }
    }
}
