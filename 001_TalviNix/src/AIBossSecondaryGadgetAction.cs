/*
 * Points the shared command cycle of AIBossControllerAction at the controller's SecondaryGadget
 * flag.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIBossSecondaryGadgetAction : AIBossControllerAction
    {
        protected override void _SetControllerCommand(bool value)
        {
            base._SetControllerCommand(value);
            _controller.SecondaryGadget = value;
        }
    }
}
