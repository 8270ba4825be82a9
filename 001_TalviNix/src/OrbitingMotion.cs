using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Flight that keeps turning about the up axis, so it curls round like a thrown hook:
    /// parameters[0] is the start, parameters[1] the starting velocity, parameters[2].y the turn
    /// rate in degrees a second and parameters[2].z the distance after which the flight ends (0
    /// for none).
    /// </summary>
    public class OrbitingMotion : MotionBehaviour
    {
        private Vector3 _start;
        private Vector3 _velocity;
        private float _turnRate;
        private float _maxDistance;

        private Vector3 _currentVelocity;
        private float _spunAngles;
        private float _distance;

        public override bool Setup(Vector3[] parameters)
        {
            if (parameters == null || parameters.Length < 3)
            {
                return false;
            }

            _start = parameters[0];
            _velocity = parameters[1];
            _turnRate = parameters[2].y;
            _maxDistance = parameters[2].z;
            return true;
        }

        public override void Play()
        {
            base.Play();
            _currentVelocity = _velocity;
            _spunAngles = 0.0f;
            _distance = 0.0f;
            Transform.position = _start;
            if (_velocity != Vector3.zero)
            {
                Transform.rotation = Quaternion.LookRotation(_velocity, Vector3.up);
            }
        }

        /// <summary>
        /// Degrees turned since Play, whichever way the flight turns.
        /// </summary>
        public float GetSpunAngles()
        {
            return _spunAngles;
        }

        protected override bool _Move(float deltaTime)
        {
            float turn = _turnRate * deltaTime;
            _currentVelocity = Quaternion.AngleAxis(turn, Vector3.up) * _currentVelocity;
            _spunAngles += Mathf.Abs(turn);

            Vector3 step = _currentVelocity * deltaTime;
            Transform.position += step;
            if (_currentVelocity != Vector3.zero)
            {
                Transform.rotation = Quaternion.LookRotation(_currentVelocity, Vector3.up);
            }

            _distance += step.magnitude;
            return _maxDistance <= 0.0f || _distance < _maxDistance;
        }
    }
}
