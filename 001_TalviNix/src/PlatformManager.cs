using System.Collections;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    ///     Entry point to the platform layer. The platform is chosen by the components on this
    ///     object: one each of PlatformAPI, PlatformNetwork, PlatformUsers, PlatformStorage and
    ///     PlatformAchievements, or of their platform subclasses.
    /// </summary>
    [DisallowMultipleComponent]
    public class PlatformManager : MonoBehaviour
    {
        public static PlatformManager Instance { get; private set; }

        /// <summary>
        /// Hosts and clients only see each other's sessions when these are equal.
        /// </summary>
        public int gameVersion = 1;

        public PlatformAPI API { get; private set; }
        public PlatformNetwork Network { get; private set; }
        public PlatformUsers Users { get; private set; }
        public PlatformStorage Storage { get; private set; }
        public PlatformAchievements Achievements { get; private set; }
        public GameSettings GameSettings { get; private set; }

        private bool _initialized;

        /// <summary>
        /// The parts are found here, so other managers' Awake may already use them; Initialize
        /// starts them later.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            _FindParts();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Starts the platform parts once, then loads the settings when storage is ready. Later
        /// calls only make this the active platform again.
        /// </summary>
        public void Initialize()
        {
            _FindParts();

            if (_initialized)
            {
                return;
            }

            _initialized = true;

            API.Initialize();
            Users.OnUserChanged += Storage.OnUserChanged;
            Users.Initialize();
            Network.Initialize();
            Achievements.Initialize();

            StartCoroutine(_LoadSettings());
        }

        /// <summary>
        /// Shown to players and used as the key of packed invites, so it names the exact build.
        /// </summary>
        public string GetBuildDescription()
        {
            return string.Format("{0}.{1}", Application.version, gameVersion);
        }

        private void _FindParts()
        {
            if (GameSettings == null)
            {
                GameSettings = new GameSettings();
            }

            API = GetComponent<PlatformAPI>();
            Network = GetComponent<PlatformNetwork>();
            Users = GetComponent<PlatformUsers>();
            Storage = GetComponent<PlatformStorage>();
            Achievements = GetComponent<PlatformAchievements>();

            GameManagers.Platform = this;
        }

        private IEnumerator _LoadSettings()
        {
            yield return new WaitUntil(() => Storage.IsReady());
            Storage.LoadSettings();
        }
    }
}
