using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Camera behind a single viking that the player turns with the look stick: InputLook turns it
    /// round the target and tilts it within the pitch limits, it keeps distance behind the target's
    /// middle, and the local hero faces and aims where it looks.
    /// </summary>
    public class ThirdPersonVikingCamera : GameCamera
    {
        public float distance = 6f;
        public float height = 1.5f;
        /// <summary>
        /// Degrees a second at full stick.
        /// </summary>
        public float lookSpeed = 120f;
        public float minPitch = -20f;
        public float maxPitch = 60f;

        private IGameCam _target;
        private float _yaw;
        private float _pitch = 15f;

        public Vector2 InputLook { get; set; }

        public override void AddTarget(IGameCam target)
        {
            _target = target;
        }

        public override void RemoveTarget(IGameCam target)
        {
            if (_target == target)
            {
                _target = null;
            }
        }

        protected override void LateUpdate()
        {
            if (_target == null)
            {
                base.LateUpdate();
                return;
            }

            // While the base class focuses a target, the camera stands where the focus puts it and
            // the look does not turn it.
            if (_focusing)
            {
                _transform.position = _focusPos;
                _transform.rotation = _focusRot;
                return;
            }

            _yaw += InputLook.x * lookSpeed * Time.deltaTime;
            _pitch = Mathf.Clamp(_pitch - InputLook.y * lookSpeed * Time.deltaTime, minPitch, maxPitch);

            Vector3 pivot = _target.Position + Vector3.up * Mathf.Max(height, _target.Height / 2f);
            Quaternion rotation = Quaternion.Euler(_pitch, _yaw, 0f);

            _transform.position = pivot - rotation * Vector3.forward * distance + _shakeOffset;
            _transform.rotation = rotation;

            // The third-person hero takes no heading of its own: it aims along the camera's yaw.
            HeroController controller = PlayerEntity.Instance ? HeroController.Get(PlayerEntity.Instance.character) : null;
            if (controller)
            {
                controller.Direction = Quaternion.Euler(0f, _yaw, 0f) * Vector3.forward;
            }
        }
    }
}
