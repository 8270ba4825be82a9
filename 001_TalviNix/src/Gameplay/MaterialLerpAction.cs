/*
 * Fades the _Color of the selected renderers' materials from their current colors toward one end
 * color, following an animation curve over roughly one second of unscaled time. Run starts a
 * coroutine that collects the renderers, records their start colors, and then updates them each
 * frame. Stop cancels that coroutine. _isLerping prevents overlapping fades, and the two lists
 * hold matching per-renderer entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class MaterialLerpAction : Action
    {
        public bool hierarchy = true;
        public bool meshes = true;
        public bool particleSystems;
        public Color end;
        public AnimationCurve interpolationCurve;

        private bool _isLerping;
        private Renderer[] _renderers;

        public override void Run()
        {
            // A Run during an active fade is ignored rather than restarting it.
            if (_isLerping)
                return;

            StartCoroutine(_Lerp());
        }

        public override void Stop()
        {
            // The flag must be cleared here because stopping the coroutine skips its own final
            // reset, which would otherwise block every later Run.
            _isLerping = false;

            StopAllCoroutines();
        }

        /// <summary>
        /// Matching lists: _startColors[i] is the start color of _validRenderers[i].
        /// </summary>
        private List<Color> _startColors = new List<Color>();
        private List<Renderer> _validRenderers = new List<Renderer>();

        private IEnumerator _Lerp()
        {
            _isLerping = true;

            float t0 = Time.unscaledTime;
            float t = 0f;

            // Includes inactive children is not requested, so only active renderers are collected;
            // hierarchy chooses whether child renderers are included.
            if (target != null)
                _renderers = hierarchy ? target.GetComponentsInChildren<Renderer>() : target.GetComponents<Renderer>();
            else
                _renderers = hierarchy ? gameObject.GetComponentsInChildren<Renderer>() : gameObject.GetComponents<Renderer>();

            // The flag is cleared before bailing out so that later Runs are not blocked.
            if (_renderers == null || _renderers.Length == 0)
            {
                _isLerping = false;
                yield break;
            }

            _validRenderers.Clear();
            _startColors.Clear();
            for (int i = 0; i < _renderers.Length; i++)
            {
                // Types are compared exactly, so subclasses of these renderer types are not picked
                // up.
                var rndT = _renderers[i].GetType();

                // && binds tighter than ||, so this reads as (mesh renderer and meshes) or
                // (particle renderer and particleSystems).
                if ((rndT == typeof(MeshRenderer) || rndT == typeof(SkinnedMeshRenderer)) && meshes || (rndT == typeof(ParticleSystemRenderer)) && particleSystems)
                {
                    _validRenderers.Add(_renderers[i]);
                    // Reading .material gives the renderer its own material instance, so objects
                    // that share the material are not recolored.
                    _startColors.Add(_renderers[i].material.GetColor("_Color"));
                }
            }

            // The loop ends on the first frame after more than one second has passed. That frame
            // still applies the curve value just past t = 1.
            do
            {
                // Unscaled time keeps the fade running while Time.timeScale is 0.
                t = Time.unscaledTime - t0;

                // The curve is sampled at the elapsed seconds. For example, at t = 0.5 a linear
                // 0-to-1 curve gives p = 0.5, halfway to end.
                float p = interpolationCurve.Evaluate(t);

                for (int i = 0; i < _validRenderers.Count; i++)
                {
                    var col = Color.Lerp(_startColors[i], end, p);

                    _validRenderers[i].material.SetColor("_Color", col);
                }
                yield return null;
            } while (t <= 1f);

            _isLerping = false;
        }
    }
}
