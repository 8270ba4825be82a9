/*
 * Pooled sprite that fades itself out whenever it is enabled and then deactivates, which is what
 * IsAvailable reads to mark it free for the pool again.
 */
using UnityEngine;
using System.Collections;

namespace TalviNix
{
    public class FadeSprite : MonoBehaviour, IPoolable
    {
        public SpriteRenderer spriteRenderer;
        public AnimationCurve fadeCurve;

        /// <summary>
        /// Kept so OnDisable can stop a fade that is still running.
        /// </summary>
        Coroutine _fadeRoutine;

        public float AliveTimeOverride
        {
            get { return -1f; }
        }

        void OnEnable()
        {
            _fadeRoutine = StartCoroutine(_Fade());
        }

        void OnDisable()
        {
            if (_fadeRoutine != null)
            {
                StopCoroutine(_fadeRoutine);
            }
        }

        IEnumerator _Fade()
        {
            float fadeTime = 0;
            // The curve must have exactly two keys, and their time gap sets the duration, so keys
            // at 0 and 0.5 give half a second. Alpha is the curve's value at the elapsed time.
            if (fadeCurve != null && fadeCurve.keys.Length == 2)
            {
                fadeTime = fadeCurve.keys[1].time - fadeCurve.keys[0].time;
            }
            else
            {
                Debug.LogError("oops, something went wrong! check FadeSprite's animation curve.");
                yield break;
            }

            float t = 0;
            while (t < fadeTime)
            {
                spriteRenderer.color = spriteRenderer.color.WithA(fadeCurve.Evaluate(t));
                t += Time.deltaTime;
                yield return null;
            }

            gameObject.SetActive(false);
        }

        bool IPoolable.IsAvailable()
        {
            return !gameObject.activeSelf;
        }
    }
}
