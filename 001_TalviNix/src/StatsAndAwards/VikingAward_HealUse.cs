/*
 * Rates a hero's heal gadget use as RageHeal plus HealTeamwork trigger counts, divided by the
 * RageActivation count. A player whose GadgetType differs from healId, or who has no
 * RageActivation stat, gets NaN. A player absent from the stats gets 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_HealUse", menuName = "TalviNix/Config/Awards/VikingAward_HealUse")]
    public class VikingAward_HealUse : VikingAwardPolarized
    {
        /// <summary>
        /// Public, so a serialized value on the asset replaces this default when compared with
        /// GadgetType.
        /// </summary>
        public int healId = 3;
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
                if ((gameplayStats.GadgetType) != healId)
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

                // Kept as the divisor for the final step.
                totalRageActivations = specialAction.triggerCount;

                specialAction = gameplayStats.GetGameplayStat("RageHeal") as SpecialActionStats;
                if (specialAction != null)
                {
                    value += specialAction.triggerCount;
                }
                specialAction = gameplayStats.GetGameplayStat("HealTeamwork") as SpecialActionStats;
                if (specialAction != null)
                {
                    value += specialAction.triggerCount;
                }
                // RageActivation is fetched again here, but the divisor is the count stored
                // earlier.
                specialAction = gameplayStats.GetGameplayStat("RageActivation") as SpecialActionStats;
                if (specialAction != null)
                {
                    // Example: 2 RageHeal and 1 HealTeamwork over 3 activations gives (2 + 1) / 3
                    // = 1.
                    value /= totalRageActivations;
                }

                return value;
            }
            return 0;
        }
    }
}
