// Stand-in for Unity's UnityEngine.Time: the simulated clock the host advances frame by frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static float _time;
        internal static float _deltaTime;
        internal static float _unscaledTime;
        internal static float _unscaledDeltaTime;
        internal static float _fixedTime;
        internal static float _fixedUnscaledTime;
        internal static bool _inFixedTimeStep;
        internal static int _frameCount;
        internal static float _timeScale = 1f;
        internal static float _fixedDeltaTime = 0.02f;

        internal static void Reset()
        {
            _time = _deltaTime = _unscaledTime = _unscaledDeltaTime = _fixedTime = _fixedUnscaledTime = 0f;
            _inFixedTimeStep = false;
            _frameCount = 0;
            _timeScale = 1f;
            _fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
        }

        public static float time => _inFixedTimeStep ? _fixedTime : _time;
        public static float deltaTime => _inFixedTimeStep ? _fixedDeltaTime : _deltaTime;
        public static float unscaledTime => _inFixedTimeStep ? _fixedUnscaledTime : _unscaledTime;
        public static float unscaledDeltaTime => _unscaledDeltaTime;
        /// <summary>
        /// fixedDeltaTime is read-only in this stub, unlike Unity, where scripts can set it.
        /// </summary>
        public static float fixedDeltaTime { get => _fixedDeltaTime; }
        public static float timeScale
        {
            get => _timeScale;
            set
            {
                if (value < 0f || value > 100f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                _timeScale = value;
            }
        }
        public static int frameCount => _frameCount;
        /// <summary>
        /// This follows the simulated unscaled clock the host advances, not the wall clock as in
        /// Unity.
        /// </summary>
        public static float realtimeSinceStartup => _unscaledTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
    }
}
