using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Relies on the base behaviour.
    /// </summary>
    public class BossGadget_RepairBots : BossGadget_Base
    {
    }
}
