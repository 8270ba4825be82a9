/*
 * Drives a minion's attack visuals: each attack phase can play an attack sound, and phase 1 also
 * ramps an animator layer's weight along a curve over attackLerpTime seconds.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{

    // Generic normal attack geometry that will manage all the visual stuff
    public class AttackingMinionGeometry : MinionGeometry
    {
        public float attackLerpTime = 0.2f;
        public AnimationCurve attackLayerWeight;
        public string attackLayerName = "";

        private int _layerIndex;

        protected override void Start()
        {
            base.Start();
            // The layer index is looked up by name once here, and every later weight change reuses
            // it.
            _layerIndex = minionAnimator.GetLayerIndex(attackLayerName);
        }

        public override void Attack(int phase)
        {
            base.Attack(phase);

            if (attackSoundsSource && attackSounds)
            {
                attackSounds.Play(ref attackSoundsSource, attackSoundsOneShot);
            }

            if (phase == 1)
            {
                StartCoroutine(_LerpAttackLayer());
            }

        }

        IEnumerator _LerpAttackLayer()
        {
            float startTime = Time.time;
            float t = 0;

            do
            {
                // Normalised progress, e.g. 0.1 s into a 0.2 s lerp gives t = 0.5; the do-while
                // loop ends after the frame where t passes 1.
                t = (Time.time - startTime) / attackLerpTime;
                minionAnimator.SetLayerWeight(_layerIndex, attackLayerWeight.Evaluate(t));
                yield return null;
            }
            while (t <= 1);

        }

    }

}
