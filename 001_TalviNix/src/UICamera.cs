using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// The camera the UI canvases render with; it registers itself with the VideoManager.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class UICamera : MonoBehaviour
    {
        private Camera _camera;

        public Camera Camera
        {
            get
            {
                if (_camera == null)
                {
                    _camera = GetComponent<Camera>();
                }
                return _camera;
            }
        }

        private void Awake()
        {
            if (VideoManager.Instance)
            {
                VideoManager.Instance.UICamera = this;
            }
        }
    }
}
