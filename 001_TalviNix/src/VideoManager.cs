using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Holds the cameras of the running scenes (each registers itself when it wakes), the content
    /// the next loading screen shows and the look of desaturated UI images.
    /// </summary>
    public class VideoManager : MonoBehaviour
    {
        public static VideoManager Instance { get; private set; }

        [Header("UI")]
        public Color uiDesaturateColor = Color.gray;
        public Material uiDesaturageMaterial;

        private Camera _mainCamera;

        public GameCamera GameCamera { get; set; }
        public UICamera UICamera { get; set; }

        /// <summary>
        /// Shown by the next loading screen instead of the selected map's art; null for the map.
        /// </summary>
        public LoadingScreenContent LoadingScreenContent { get; set; }

        /// <summary>
        /// The scene's main camera as first found, so it can be turned back on after being turned
        /// off.
        /// </summary>
        public Camera MainCamera
        {
            get
            {
                if (_mainCamera == null)
                {
                    _mainCamera = Camera.main;
                }
                return _mainCamera;
            }
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
