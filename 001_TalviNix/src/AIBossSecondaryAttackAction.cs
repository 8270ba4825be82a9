/*
 * Points the shared command cycle of AIBossControllerAction at the controller's SecondaryAttack
 * flag.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIBossSecondaryAttackAction : AIBossControllerAction
    {
        protected override void _SetControllerCommand(bool value)
        {
            base._SetControllerCommand(value);
            _controller.SecondaryAttack = value;
        }
    }
}
