/*
 * Rates a hero's mighty-blow gadget use as RageMightyBlow count plus twice the BlowCombo count,
 * divided by the RageActivation count. A player whose GadgetType differs from blowId, or who has
 * no RageActivation stat, gets NaN. A player absent from the stats gets 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_MightyBlowUse", menuName = "TalviNix/Config/Awards/VikingAward_MightyBlowUse")]
    public class VikingAward_MightyBlowUse : VikingAwardPolarized
    {
        /// <summary>
        /// Public, so a serialized value on the asset replaces this default when compared with
        /// GadgetType.
        /// </summary>
        public int blowId = 2;
        private void OnEnable()
        {
            // Each time the asset is enabled, the inherited faction field is set to HERO.
            _playerFaction = PlayerFaction.HERO;
        }

        protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
        {
            PlayerGameplayStats gameplayStats = stats.playerStats.Find(p => p.Player == player);
            if (gameplayStats != null)
            {
                if ((gameplayStats.GadgetType) != blowId)
                {
                    return float.NaN;
                }
                float value = 0;
                SpecialActionStats specialAction;
                float totalRageActivations = 0;
                specialAction = gameplayStats.GetGameplayStat("RageActivation") as SpecialActionStats;
                if (specialAction == null)
                {
                    return float.NaN;
                }

                totalRageActivations = specialAction.triggerCount;

                specialAction = gameplayStats.GetGameplayStat("RageMightyBlow") as SpecialActionStats;
                if (specialAction != null)
                {
                    value += specialAction.triggerCount;
                }
                specialAction = gameplayStats.GetGameplayStat("BlowCombo") as SpecialActionStats;
                if (specialAction != null)
                {
                    // Combos weigh double here, unlike the plain count in the combos award.
                    value += specialAction.triggerCount * 2;
                }
                // RageActivation is fetched again, but the divisor is the count stored earlier.
                specialAction = gameplayStats.GetGameplayStat("RageActivation") as SpecialActionStats;
                if (specialAction != null)
                {
                    // Example: 1 RageMightyBlow and 2 BlowCombo over 5 activations gives (1 + 2×2)
                    // / 5 = 1.
                    value /= totalRageActivations;
                }

                return value;
            }
            return 0;
        }
    }
}
