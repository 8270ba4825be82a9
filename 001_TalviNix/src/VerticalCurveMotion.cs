using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Goes from parameters[0] to parameters[1] in parameters[2].x seconds, lifted along the way
    /// by motionCurve (read over 0..1 of the trip) times parameters[2].y: a hop or an arc.
    /// </summary>
    public class VerticalCurveMotion : MotionBehaviour
    {
        public AnimationCurve motionCurve;

        private Vector3 _start;
        private Vector3 _end;
        private float _duration;
        private float _height;
        private float _time;

        public override bool Setup(Vector3[] parameters)
        {
            if (parameters == null || parameters.Length < 3)
            {
                return false;
            }

            _start = parameters[0];
            _end = parameters[1];
            _duration = parameters[2].x;
            _height = parameters[2].y;
            return true;
        }

        public override void Play()
        {
            base.Play();
            _time = 0.0f;
            Transform.position = _start;
        }

        protected override bool _Move(float deltaTime)
        {
            _time += deltaTime;
            float t = _duration > 0.0f ? Mathf.Clamp01(_time / _duration) : 1.0f;
            float lift = motionCurve != null ? motionCurve.Evaluate(t) * _height : 0.0f;
            Transform.position = Vector3.Lerp(_start, _end, t) + Vector3.up * lift;
            return t < 1.0f;
        }
    }
}
