/*
 * Points the shared command cycle of AIBossControllerAction at the controller's PrimaryGadget
 * flag.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIBossPrimaryGadgetAction : AIBossControllerAction
    {
        protected override void _SetControllerCommand(bool value)
        {
            base._SetControllerCommand(value);
            _controller.PrimaryGadget  = value;
        }
    }
}
