using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Straight line at constant speed: parameters[0] is the start and parameters[1] the velocity.
    /// Setup places the object at the start, where it stands until Play; it runs until stopped.
    /// </summary>
    public class RectiliniarMotion : MotionBehaviour
    {
        private Vector3 _start;
        private Vector3 _velocity;

        public override bool Setup(Vector3[] parameters)
        {
            if (parameters == null || parameters.Length < 2)
            {
                return false;
            }

            _start = parameters[0];
            _velocity = parameters[1];
            Transform.position = _start;
            return true;
        }

        public override void Play()
        {
            base.Play();
            Transform.position = _start;
        }

        protected override bool _Move(float deltaTime)
        {
            Transform.position += _velocity * deltaTime;
            return true;
        }
    }
}
