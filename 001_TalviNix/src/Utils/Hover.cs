using System.Collections;
using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// Bobs its object up and down around where it stands; Play starts the bobbing after a
    /// delay, for example once a dropped item has landed.
    /// </summary>
    public class Hover : MonoBehaviour
    {
        public float amplitude = 0.25f;
        public float frequency = 0.5f;

        private Coroutine _hoverRoutine;

        public void Play(float delay)
        {
            if (_hoverRoutine != null)
            {
                StopCoroutine(_hoverRoutine);
            }
            _hoverRoutine = StartCoroutine(_Hover(delay));
        }

        private IEnumerator _Hover(float delay)
        {
            yield return new WaitForSeconds(delay);

            Vector3 basePosition = transform.localPosition;
            float startTime = Time.time;
            while (true)
            {
                float offset = Curves.EvaluateWave(Curves.E_WAVE_TYPES.SIN, 0f, amplitude, 0f, frequency, startTime);
                transform.localPosition = basePosition + Vector3.up * offset;
                yield return null;
            }
        }
    }
}
