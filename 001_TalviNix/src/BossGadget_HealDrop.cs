/*
 * Sends the same cursor-targeted spawn request as BossGadget_HealTotem.
 */
using UnityEngine;

namespace TalviNix
{
    public class BossGadget_HealDrop : BossGadget_HealTotem
    {
    }
}
