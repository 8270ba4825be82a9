/*
 * Blends a particle field between its authored values and an alternate parameter set when an
 * object with the target tag enters or leaves, easing over lerpTime seconds. Awake snapshots the
 * field's count, turbulence and speed scale so exit can return to them. Each enter or exit stops
 * any running blend and starts a new one from the opposite preset rather than from the field's
 * current values.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class ParticleFieldController : MonoBehaviour
    {
        [Serializable]
        public class Params
        {
            public int   particleCount = 8000;
            public float turbulenceFrequency = 0.1f;
            public float stretch = 10.0f;
        }
        
        public PAParticleField pfield;
        public string          targetTag;
        public Params          parameters;
        public float           lerpTime = 1.0f;

        /// <summary>
        /// Snapshot of the field as authored, filled in Awake and used as the target of exit
        /// blends.
        /// </summary>
        private Params _initParams = new Params();

        void Awake()
        {
            _initParams.particleCount = pfield.particleCount;
            _initParams.turbulenceFrequency = pfield.turbulenceFrequency;
            // stretch is stored into and read back from the field's speed scale multiplier.
            _initParams.stretch = pfield.speedScaleMultiplier;
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag(targetTag))
            {
                Activate(true);
            }
        }

        public void OnTriggerExit(Collider other)
        {
            if (other.CompareTag(targetTag))
            {
                Activate(false);
            }
        }

        public void Activate(bool activate)
        {
            // Stopping first keeps two blends from writing the field on the same frames.
            StopAllCoroutines();
            StartCoroutine(_CombineFog(activate));
        }

        IEnumerator _CombineFog(bool direction)
        {
            Params target  = direction ? parameters : _initParams;
            Params initial = !direction ? parameters : _initParams;

            float time = 0.0f;
            while (time < lerpTime)
            {
                // Example: from 8000 to 2000 particles with lerpTime 1, at time 0.5 the count is
                // 5000; Clamp01 keeps the factor within 0 to 1.
                pfield.particleCount = Mathf.RoundToInt(Mathf.Lerp(initial.particleCount, target.particleCount, Mathf.Clamp01(time / lerpTime)));
                pfield.turbulenceFrequency = Mathf.Lerp(initial.turbulenceFrequency, target.turbulenceFrequency, Mathf.Clamp01(time / lerpTime));
                pfield.speedScaleMultiplier = Mathf.Lerp(initial.stretch, target.stretch, Mathf.Clamp01(time / lerpTime));
                time += Time.deltaTime;
                yield return null;
            }

            // The loop ends once time reaches lerpTime, usually before a factor of exactly 1, so
            // the target values are written here; with lerpTime 0 the loop is skipped and the
            // values snap at once.
            pfield.particleCount = target.particleCount;
            pfield.turbulenceFrequency = target.turbulenceFrequency;
            pfield.speedScaleMultiplier = target.stretch;
        }
    }
}
