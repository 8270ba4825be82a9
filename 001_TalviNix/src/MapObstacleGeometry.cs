/*
 * Animates a map obstacle's wall: an animator bool marks it destroyed, a trigger plays hits, and
 * an optional sink lowers the wall by sinkTimeDepth after a delay. Respawn clears the bool and
 * puts the wall back where the sink began.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{

    public class MapObstacleGeometry : ActorGeometry
    {

        [Header("References")]
        public Animator wallAnimator;
        public Lifebar lifebar;

        [Header("Sink")]
        public bool useSink;
        public float sinkTimeDelay = 3;
        public float sinkTimeDuration = 3;
        public float sinkTimeDepth = 10;

        private Coroutine sinkRoutine;
        private Vector3 sinkOrigin;

        public virtual void Die()
        {
            wallAnimator.SetBool("Destroyed", true);

            if (useSink)
            {
                // A repeated Die stops the running sink and keeps the first origin, so a part-sunk
                // position never becomes the origin.
                if (sinkRoutine != null)
                    StopCoroutine(sinkRoutine);
                else
                    sinkOrigin = transform.localPosition;
                sinkRoutine = StartCoroutine(_SinkRoutine());
            }
        }

        public virtual void Respawn()
        {
            wallAnimator.SetBool("Destroyed", false);

            // sinkRoutine stays set after the sink finishes, so a fully sunk wall is still put
            // back; clearing it lets the next Die record a fresh origin.
            if (sinkRoutine != null)
            {
                StopCoroutine(sinkRoutine);
                sinkRoutine = null;
                transform.localPosition = sinkOrigin;
            }
        }

        public override void OnDamageReceived()
        {
            base.OnDamageReceived();
            wallAnimator.SetTrigger("TakeDamage");
        }

        /// <summary>
        /// Moves the wall down by sinkTimeDepth over sinkTimeDuration after a delay; Respawn stops
        /// it and raises the wall back, and the last frame can stop just short of full depth.
        /// </summary>
        IEnumerator _SinkRoutine()
        {
            yield return new WaitForSeconds(sinkTimeDelay);

            Vector3 localPosition1 = sinkOrigin;
            Vector3 localPosition2 = localPosition1 + Vector3.down * sinkTimeDepth;
            for (float elapsed = 0; elapsed < sinkTimeDuration; elapsed += Time.deltaTime)
            {
                // Linear progress: 1.5 s into a 3 s sink with depth 10 puts the wall 5 units down.
                transform.localPosition = Vector3.Lerp(localPosition1, localPosition2, elapsed / sinkTimeDuration);
                yield return null;
            }
        }

    }

}
