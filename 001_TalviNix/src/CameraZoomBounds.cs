/*
 * Exposes two world points along this object's forward axis, at distances front and back. Access
 * is through a static Instance set in Awake and cleared in OnDestroy.
 */
using UnityEngine;

namespace TalviNix
{
    public class CameraZoomBounds : MonoBehaviour {

        public float front = 0f;
        public float back;

        /// <summary>
        /// At the origin facing +z, a front of 2 gives (0,0,2); a negative value lies behind the
        /// object.
        /// </summary>
        public Vector3 Front { get { return _transform.position + _transform.forward * front; } }
        public Vector3 Back { get { return _transform.position + _transform.forward * back; } }
        public static CameraZoomBounds Instance { get; private set; }
        
        private Transform _transform;

        void Awake()
        {
            _transform = transform;
            Instance = this;
        }

	    void Start () {
	
	    }

        void OnDestroy() {
            Instance = null;
        }
    }
}
