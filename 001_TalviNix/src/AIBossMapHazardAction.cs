/*
 * Points the shared command cycle of AIBossControllerAction at the controller's HazardActivation
 * flag.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIBossMapHazardAction : AIBossControllerAction
    {
        protected override void _SetControllerCommand(bool value)
        {
            base._SetControllerCommand(value);
            _controller.HazardActivation= value;
        }
    }
}
