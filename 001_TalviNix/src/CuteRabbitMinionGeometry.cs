/*
 * Drives the rabbit's animator for attacks, and records the death locally before the shared
 * geometry death handling runs.
 */
using UnityEngine;

namespace TalviNix
{
    public class CuteRabbitMinionGeometry : MinionGeometry
    {
        protected bool _dead = false;

        public override void Attack(int phase)
        {
            // Phase 1 fires the Attack trigger; any other phase clears it, so a pending trigger
            // cannot fire later.
            if(phase == 1)
            {
                this.minionAnimator.SetTrigger("Attack");
            }
            else
            {
                this.minionAnimator.ResetTrigger("Attack");
            }
        }

        public override void Die()
        {
            this._dead = true;
            base.Die();
        }
    }
}
