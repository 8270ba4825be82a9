/*
 * Animates a heal barrel's visuals: Spawn grows the model along scaleUpCurve, and Death swaps the
 * model for death geometry that sinks into the ground and then removes itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class HealBarrelGeometry : ActorGeometry
    {
        [Header("References")]
        public Lifebar            lifebar;
        public Transform          scaleableTransform;
        public Transform          deathGeo;
        
        [Header("Parameters")]
        public AnimationCurve     scaleUpCurve;
        public float              sinkDelay = 1.0f;
        public float              sinkTime = 2.0f;
        public float              sinkDepth = 2.0f;

        public void Spawn()
        {
            StartCoroutine(_ScaleUpRoutine());
        }

        public void Death()
        {
            // Detached so it outlives the actor's destruction while it sinks.
            transform.SetParent(null);
            StartCoroutine(_SinkRoutine());
        }

        private IEnumerator _SinkRoutine()
        {
            scaleableTransform.gameObject.SetActive(false);
            deathGeo.gameObject.SetActive(true);
            yield return new WaitForSeconds(sinkDelay);
            var sinkTargetPos = deathGeo.localPosition + Vector3.down * sinkDepth;
            var initialPos = deathGeo.localPosition;
            var t = sinkTime;
            while (t > 0)
            {
                // The lerp factor rises from 0 as t counts down. With a sinkTime of 2 and a depth
                // of 2, 0.5 s left gives 0.75, which is 1.5 units down.
                deathGeo.localPosition = Vector3.Lerp(initialPos,sinkTargetPos, 1f-t/sinkTime);
                t        -= Time.deltaTime;
                yield return null;
            }
            Destroy(gameObject);
        }
        
        private IEnumerator _ScaleUpRoutine()
        {
            var t = 0f;
            // The duration is the time of the last key, so the curve needs at least one key.
            var totalTime = scaleUpCurve[scaleUpCurve.keys.Length - 1].time;

            while (t <= totalTime)
            {
                // The scale follows the curve value directly, so a curve ending at 1 leaves the
                // model at its normal size.
                scaleableTransform.localScale = Vector3.one * scaleUpCurve.Evaluate(t);
                yield return null;
                t += Time.deltaTime;
            }
        }
    }
}
