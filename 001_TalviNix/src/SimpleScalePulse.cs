using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Breathes its object's scale around the scale it had when enabled, and puts that scale back
    /// when disabled.
    /// </summary>
    public class SimpleScalePulse : MonoBehaviour
    {
        /// <summary>
        /// Fraction of the base scale added at the top of a pulse; 0.1 swings between 0.9 and 1.1.
        /// </summary>
        public float amplitude = 0.1f;
        public float frequency = 1f;

        private Vector3 _baseScale;
        private float _startTime;

        private void OnEnable()
        {
            _baseScale = transform.localScale;
            _startTime = Time.time;
        }

        private void OnDisable()
        {
            transform.localScale = _baseScale;
        }

        private void Update()
        {
            float pulse = 1f + amplitude * Mathf.Sin((Time.time - _startTime) * frequency * 2f * Mathf.PI);
            transform.localScale = _baseScale * pulse;
        }
    }
}
