/*
 * Egg minion config asset. morphTime is the number of seconds the egg waits before it asks for its
 * upgrade.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu( fileName = "FortressEggMinionParameters", menuName = "TalviNix/Config/Minions/FortressEggMinionParameters")]
    public class FortressEggMinionParameters : MinionParameters
    {
        [Header( "Upgrades")]
        public float morphTime = 10f;
    }
}
