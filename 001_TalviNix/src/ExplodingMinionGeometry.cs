/*
 * Adds explosion visuals to a minion's geometry. Sparks play while the object is enabled and stop
 * on death unless a death geometry override is set. The explosion effect and the attack sounds
 * play when the owning minion reaches attack phase 2.
 */
using UnityEngine;

namespace TalviNix
{
    public class ExplodingMinionGeometry : MinionGeometry
    {
        [Header("Exploding Minion Params")]
        public GameFx explodeFx = null;
        public ParticleSystem sparksFx = null;

        protected override void OnEnable()
        {
            base.OnEnable();
            if(this.sparksFx != null)
            {
                this.sparksFx.Play(true);
            }
        }

        public override void Die()
        {
            base.Die();
            if(this.deathGeometryOverride == null && this.sparksFx != null)
            {
                this.sparksFx.Stop();
            }
        }

		public override void Attack(int phase)
        {
			base.Attack(phase);
            // Move is zeroed on every attack call, so no movement animation runs during the
            // attack.
            minionAnimator.SetFloat("Move", 0);
            if(explodeFx && (_targetObject as BaseMinion).AttackPhase == 2)
            {
				if(attackSoundsSource && attackSounds)
				{
					attackSounds.Play(ref attackSoundsSource, attackSoundsOneShot);
				}
                explodeFx.PlayFx();
            }
		}
    }
}
