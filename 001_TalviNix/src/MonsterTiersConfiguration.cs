/*
 * Monster configuration holding per-tier data and resolving a tier request to the closest defined
 * tier at or below it.
 */
using System;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "MonsterTiersConfiguration", menuName = "TalviNix/Config/Monsters/TiersConfiguration")]
    public class MonsterTiersConfiguration : MonsterConfiguration
    {
        /// <summary>
        /// Array of TierData
        /// Tier indices in this array are not relevant
        /// </summary>
        public TierData[] tiers;

        /// <summary>
        /// Returns data for the specific tier
        /// </summary>
        public override TierData GetData(int tier)
        {
            if (tiers == null || tiers.Length == 0)
            {
                return null;
            }

            TierData td = null;
            int curTier = -1;

            // An exact tier returns at once; otherwise the highest tier not above the request is
            // kept, so with tiers 0 and 2 a request for 1 gets tier 0's data, 3 gets tier 2's, and
            // a request below all tiers gets null.
            for (int i = 0; i < tiers.Length; ++i)
            {
                TierData t = tiers[i];
                if (t.tier == tier)
                {
                    return t;
                }
                else if (t.tier > curTier && t.tier <= tier)
                {
                    curTier = t.tier;
                    td = tiers[i];
                }
            }

            return td;
        }
    }
}
