/*
 * Skeleton geometry that fires the attack trigger on phase 1 and copies the attack and movement
 * speed multipliers into animator float parameters after the base geometry handles them; it also
 * holds the colour material helper that the skeleton minion uses for tinting.
 */
using UnityEngine;

namespace TalviNix
{
    public class HagSkeletonMinionGeometry : MinionGeometry
    {
        public TalviNix.Utils.PlayerColorMaterialHelper playerColorMaterialHelper = null;

        private const string c_attackSpeedParam = "AttackSpeedMulti";
        private const string c_movementSpeedParam = "MoveSpeedMulti";

        public override void Attack(int phase)
        {
            if(phase == 1)
            {
                this.minionAnimator.SetTrigger("Attack");
            }
        }

        public override void SetAttackAnimSpeed(float value)
        {
            base.SetAttackAnimSpeed(value);

            this.minionAnimator.SetFloat(c_attackSpeedParam, value);
        }

        public override void SetMoveAnimSpeed(float value)
        {
            base.SetMoveAnimSpeed(value);

            this.minionAnimator.SetFloat(c_movementSpeedParam, value);
        }
    }
}
