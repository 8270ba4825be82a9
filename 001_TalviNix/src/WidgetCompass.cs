/*
 * Scrolls a compass strip by shifting the RawImage's uvRect x. The offset comes from the camera's
 * yaw measured against northGlobalRotation.y, and it is recomputed only when that angle changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{

    public class WidgetCompass : HUDWidget
    {
        public RawImage scrollingImage;
        public Vector3 northGlobalRotation;

        private float _compassAngle = -1;
        private Vector2 _scrPos;
        private Transform _cameraTransfrorm;

        public void Start()
        {
            _cameraTransfrorm = VideoManager.Instance.GameCamera.transform;
        }

        void Update()
        {
            _SetCompassAngle(-Mathf.DeltaAngle(_cameraTransfrorm.rotation.eulerAngles.y, northGlobalRotation.y));
        }

        private void _SetCompassAngle(float angle)
        {
            if (_compassAngle == angle)
                return;

            _compassAngle = angle;

            // The angle, in -180..180, is wrapped into 0..360 and then normalized to 0..1. For
            // example, -90 becomes 270 and gives an offset of 0.75.
            _scrPos = Vector2.right * Mathf.InverseLerp(0f, 360f, (360 + _compassAngle) % 360);
            Rect rect = scrollingImage.uvRect;
            rect.x = _scrPos.x;
            scrollingImage.uvRect = rect;
        }
    }
}
