/*
 * Rates a hero's poison gadget use as RagePoison count plus twice the PoisonCombo count, divided
 * by the RageActivation count when that count is above zero. A player whose GadgetType differs
 * from poisonId, or who has no RageActivation stat, gets NaN. A player absent from the stats gets
 * 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_PoisonUse", menuName = "TalviNix/Config/Awards/VikingAward_PoisonUse")]
    public class VikingAward_PoisonUse : VikingAwardPolarized
    {
        /// <summary>
        /// Public, so a serialized value on the asset replaces this default when compared with
        /// GadgetType.
        /// </summary>
        public int poisonId = 5;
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
                if ((gameplayStats.GadgetType) != poisonId)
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

                specialAction = gameplayStats.GetGameplayStat("RagePoison") as SpecialActionStats;
                if (specialAction != null)
                {
                    value += specialAction.triggerCount;
                }
                specialAction = gameplayStats.GetGameplayStat("PoisonCombo") as SpecialActionStats;
                if (specialAction != null)
                {
                    // Example: 3 RagePoison and 1 PoisonCombo over 5 activations gives (3 + 2) / 5
                    // = 1. With 0 activations the weighted sum of 5 is returned unchanged.
                    value += specialAction.triggerCount * 2;
                }

                // The weighted count is turned into a per-activation ratio.
                if(totalRageActivations > 0)
                {
                    value /= totalRageActivations;
                }

                return value;
            }
            return 0;
        }
    }
}
