/*
 * Shows the fly's visuals. It forwards the animator's FlyFart event to the owning actor, and on
 * death it triggers the death animation and effect, then sinks the body downward.
 */
using UnityEngine;
using System.Collections;
using System;

namespace TalviNix
{
    public class BuzzingFlyMinionGeometry : ActorGeometry
    {
        [Header("References")]
        public Animator anim;
        public Transform rootGeo;
        public Lifebar lifeBar;
        public GameFx deathFx;

        AnimatorEventReceiver _evRec;

        [Header("Parameters")]
        public float sinkDelay = 1.0f;
        public float sinkDuration = 1.0f;
        public float sinkSpeed = 10.0f;

        protected override void Start()
        {
            base.Start();
            // Start expects an AnimatorEventReceiver on the animator's object.
            this._evRec = this.anim.GetComponent<AnimatorEventReceiver>();
            this._evRec.OnAnimatorEvent += this._OnAnimEvent;
        }

        private void _OnAnimEvent(String evName)
        {
            // TargetObject is cast directly, so a target of another type throws
            // InvalidCastException here.
            if (evName.Equals("FlyFart"))
            {
                ((BuzzingFlyMinionActor)this.TargetObject).OnAnimFlyFart();
            }
        }

        public void PlayMovementAnim(bool moving)
        {
            this.anim.SetBool("Moving", moving);
        }

        public void PlayHealAnim()
        {
            this.anim.SetTrigger("Heal");
        }

        public void PlayDeathAnim()
        {
            this.anim.SetTrigger("Death");
            this.deathFx.PlayFx(null);
            this.StartCoroutine(this._SinkRoutine());
        }

        public void UpdateLifebar(float v)
        {
            this.lifeBar.UpdateLevel(v);
        }

        /// <summary>
        /// After sinkDelay, moves rootGeo down in world space at sinkSpeed for sinkDuration
        /// seconds, which with the defaults is about 10 units over one second.
        /// </summary>
        IEnumerator _SinkRoutine()
        {
            yield return new WaitForSeconds(this.sinkDelay);
            float t = this.sinkDuration;
            while (t > 0)
            {
                t -= Time.deltaTime;
                this.rootGeo.transform.Translate(Vector3.down * this.sinkSpeed * Time.deltaTime, Space.World);
                yield return null;
            }
        }
    }
}
