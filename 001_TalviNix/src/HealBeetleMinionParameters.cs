/*
 * Asset config that adds two heal amounts, one for players and one for other minions, both 30 by
 * default.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "HealBeetleMinionParameters",
                     menuName = "TalviNix/Config/Minions/HealBeetleMinionParams")]
    public class HealBeetleMinionParameters : ShroomMinionParameters
    {
        public float healAmmountPlayer = 30f;
        public float healAmmountOtherMinions = 30f;
    }
}
