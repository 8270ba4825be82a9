/*
 * Plays a one-shot colour animation. PlayFx activates the object and starts _Play, which pushes a
 * gradient colour into every IColorable child each frame and deactivates the object when done.
 * IsPlaying and _playRoutine are cleared both at the end and in OnDisable, because deactivating
 * the object stops the coroutine before it can finish.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// A telegraph that shows itself for duration seconds while its colourable parts run through
    /// gradient, then hides again.
    /// </summary>
    public class GradientColorHelper : MonoBehaviour
    {
        public Gradient gradient;
        public float duration = 1f;

        private Coroutine _playRoutine;

        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Restarts from the gradient's start when already playing.
        /// </summary>
        public void PlayFx()
        {
            gameObject.SetActive(true);
            if (_playRoutine != null)
            {
                StopCoroutine(_playRoutine);
            }
            _playRoutine = StartCoroutine(_Play());
        }

        private IEnumerator _Play()
        {
            IsPlaying = true;
            // Children are collected once per play, so IColorables added during playback are not
            // coloured.
            IColorable[] colorables = GetComponentsInChildren<IColorable>();

            float time = 0f;
            // With a duration of 0 or less the loop never runs, and only the end colour is set.
            while (time < duration)
            {
                // Example: with duration 2, at time 0.5 the gradient is evaluated at 0.25.
                _SetColor(colorables, gradient.Evaluate(time / duration));
                time += Time.deltaTime;
                yield return null;
            }
            // The last frame usually stops short of 1, so the end colour is set explicitly.
            _SetColor(colorables, gradient.Evaluate(1f));

            IsPlaying = false;
            _playRoutine = null;
            gameObject.SetActive(false);
        }

        private void _SetColor(IColorable[] colorables, Color color)
        {
            for (int i = 0; i < colorables.Length; i++)
            {
                colorables[i].ColorableColor = color;
            }
        }

        private void OnDisable()
        {
            IsPlaying = false;
            _playRoutine = null;
        }
    }
}
