using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Runs through a list of points in a set time: parameters[0].x is the time and the rest are
    /// the checkpoints, passed at an even speed. UpdateMotion swaps in new checkpoints (all of its
    /// parameters) and keeps the progress made.
    /// </summary>
    public class CheckpointMotion : MotionBehaviour
    {
        private Vector3[] _checkpoints;
        private float _duration;
        private float _time;

        public override bool Setup(Vector3[] parameters)
        {
            if (parameters == null || parameters.Length < 2)
            {
                return false;
            }

            _duration = parameters[0].x;
            _checkpoints = new Vector3[parameters.Length - 1];
            System.Array.Copy(parameters, 1, _checkpoints, 0, _checkpoints.Length);
            return true;
        }

        public override void UpdateMotion(Vector3[] parameters)
        {
            if (parameters == null || parameters.Length < 1)
            {
                return;
            }

            _checkpoints = (Vector3[])parameters.Clone();
        }

        public override void Play()
        {
            base.Play();
            _time = 0.0f;
            Transform.position = _checkpoints[0];
        }

        protected override bool _Move(float deltaTime)
        {
            _time += deltaTime;
            float t = _duration > 0.0f ? Mathf.Clamp01(_time / _duration) : 1.0f;
            Transform.position = _GetPoint(t);
            return t < 1.0f;
        }

        /// <summary>
        /// The point a fraction t of the way along the path, by length.
        /// </summary>
        private Vector3 _GetPoint(float t)
        {
            float length = 0.0f;
            for (int i = 1; i < _checkpoints.Length; i++)
            {
                length += Vector3.Distance(_checkpoints[i - 1], _checkpoints[i]);
            }

            float remaining = t * length;
            for (int i = 1; i < _checkpoints.Length; i++)
            {
                float segment = Vector3.Distance(_checkpoints[i - 1], _checkpoints[i]);
                if (remaining <= segment && segment > 0.0f)
                {
                    return Vector3.Lerp(_checkpoints[i - 1], _checkpoints[i], remaining / segment);
                }
                remaining -= segment;
            }
            return _checkpoints[_checkpoints.Length - 1];
        }
    }
}
