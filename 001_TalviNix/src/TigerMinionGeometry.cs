/*
 * Tiger minion visuals: holds the owner-colour material helper and fires the attack trigger only
 * on attack phase 1. After the base handling, it also mirrors the attack and move speed
 * multipliers into animator float parameters.
 */
using UnityEngine;

namespace TalviNix
{
    //---------------------------------------------------------------------------------------------------
	public class TigerMinionGeometry : MinionGeometry
    {
        public TalviNix.Utils.PlayerColorMaterialHelper playerColorMaterialHelper;

        //--- Private vars. -------------------------------------------------------------------------
        const string c_attackSpeedParam = "AttackSpeedMulti";
        const string c_movementSpeedParam = "MoveSpeedMulti";

        //--- Overrides -----------------------------------------------------------------------------
        public override void Attack(int phase)
        {
            // Other phases are ignored, so the trigger fires once per attack.
            if (phase == 1)
            {
                this.minionAnimator.SetTrigger("Attack");
            }
        }

        public override void SetAttackAnimSpeed(float value)
        {
            base.SetAttackAnimSpeed(value);
            // Sent after the base call so the animator's own speed parameter tracks the same
            // value.
            this.minionAnimator.SetFloat(c_attackSpeedParam, value);
        }

        public override void SetMoveAnimSpeed(float value)
        {
            base.SetMoveAnimSpeed(value);
            this.minionAnimator.SetFloat(c_movementSpeedParam, value);
        }
    }
}
