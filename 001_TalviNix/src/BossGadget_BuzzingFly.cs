/*
 * Uses BossGadget_Base unchanged: the rage check, the start command and cooldown tracking.
 */
using UnityEngine;

namespace TalviNix
{
    public class BossGadget_BuzzingFly : BossGadget_Base
    {
    }
}
