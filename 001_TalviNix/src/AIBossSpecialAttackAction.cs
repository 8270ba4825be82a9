/*
 * Points the shared command cycle of AIBossControllerAction at the controller's SpecialAttack
 * flag.
 */
using UnityEngine;

namespace TalviNix
{

    public class AIBossSpecialAttackAction : AIBossControllerAction
    {
        protected override void _SetControllerCommand(bool value)
        {
            base._SetControllerCommand(value);
            _controller.SpecialAttack = value;

        }
    }
}
