/*
 * Full-screen fade that runs each camera frame through a material built from the assigned shader.
 * Play sets the material's color once, then a coroutine animates its value parameter along a curve
 * over the configured time. A new Play stops any fade still running, so only one fade drives the
 * material at a time. The material is created when the component is enabled and destroyed when it
 * is disabled.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using System.Collections;

namespace TalviNix
{
    public class FadeToColorPostEffect : MonoBehaviour
    {
        public Shader shader;

        private Material _mat;

        private const string param_value = "_Value";
        private const string param_color = "_Color";

        private Coroutine _playRoutine;

        private void OnEnable()
        {
            if (_mat == null && shader != null)
            {
                _mat = new Material(shader);
            }
        }


        private void OnDisable()
        {
            if (_mat != null)
            {
                Destroy(_mat);
            }
        }


        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Without a material, the frame is copied unchanged so the camera still outputs an
            // image.
            if (_mat == null)
            {
                Graphics.Blit(source, destination);
            }
            else
            {
                Graphics.Blit(source, destination, _mat);
            }
        }


        public void Play(FadeToColorPostEffectSettings config)
        {
            if (!enabled)
            {
                enabled = true;
            }
            if (_playRoutine != null)
            {
                StopCoroutine(_playRoutine);
            }
            _playRoutine = StartCoroutine(PlayRoutine(config));
        }


        private IEnumerator PlayRoutine(FadeToColorPostEffectSettings config)
        {
            _mat.SetColor(param_color, config.color);
            float time = 0f;
            // With a time of zero the loop is skipped and only the curve's end value is applied.
            while (time < config.time)
            {
                var t = time / config.time;
                _mat.SetFloat(param_value, config.curve.Evaluate(t));
                time += Time.deltaTime;
                yield return null;
            }
            // The loop exits before t reaches 1, so the end value is set explicitly. For example,
            // with time 0.5 and 0.2 s frames, t goes 0, 0.4, 0.8 and then the loop stops.
            _mat.SetFloat(param_value, config.curve.Evaluate(1f));

            if (config.disableOnEnd)
            {
                enabled = false;
            }
        }
    }
}
