/*
 * Rates a hero's berserk gadget use as RageBerserk plus BerserkTeamwork trigger counts, divided by
 * the RageActivation count when that count is above zero. A player whose GadgetType differs from
 * berserkId, or who has no RageActivation stat, gets NaN. A player absent from the stats gets 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_BerserkUse", menuName = "TalviNix/Config/Awards/VikingAward_BerserkUse")]
    public class VikingAward_BerserkUse : VikingAwardPolarized
    {
        /// <summary>
        /// Public, so a serialized value on the asset replaces this default when compared with
        /// GadgetType.
        /// </summary>
        public int berserkId = 7;
        private void OnEnable()
        {
            // Each time the asset is enabled, the inherited faction field is set to HERO.
            _playerFaction = PlayerFaction.HERO;
        }

        protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
        {
            // List.Find returns the first entry whose Player equals the given player, or null when
            // none does.
            PlayerGameplayStats gameplayStats = stats.playerStats.Find(p => p.Player == player);
            if (gameplayStats != null)
            {
                if ((gameplayStats.GadgetType) != berserkId)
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

                // Example: 3 RageBerserk and 1 BerserkTeamwork over 2 activations gives (3 + 1) /
                // 2 = 2.
                totalRageActivations = specialAction.triggerCount;

                specialAction = gameplayStats.GetGameplayStat("RageBerserk") as SpecialActionStats;
                if (specialAction != null)
                {
                    value += specialAction.triggerCount;
                }
                specialAction = gameplayStats.GetGameplayStat("BerserkTeamwork") as SpecialActionStats;
                if (specialAction != null)
                {
                    value += specialAction.triggerCount;
                }

                // The sum is divided by the total rage activations whenever there are any.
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
