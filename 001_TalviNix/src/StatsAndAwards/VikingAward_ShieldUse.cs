/*
 * Rates a hero's shield gadget use as RageShield count plus twice the ShieldTeamwork count,
 * divided by the RageActivation count when that count is above zero. A player whose GadgetType
 * differs from shieldId, or who has no RageActivation stat, gets NaN. A player absent from the
 * stats gets 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_ShieldUse", menuName = "TalviNix/Config/Awards/VikingAward_ShieldUse")]
    public class VikingAward_ShieldUse : VikingAwardPolarized
    {
        /// <summary>
        /// Public, so a serialized value on the asset replaces this default when compared with
        /// GadgetType.
        /// </summary>
        public int shieldId = 1;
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
                if ((gameplayStats.GadgetType) != shieldId)
                {
                    return float.NaN;
                }
                SpecialActionStats specialAction;
                float totalRageActivations = 0;
                float value = 0;
                specialAction = gameplayStats.GetGameplayStat("RageActivation") as SpecialActionStats;
                // A missing RageActivation stat yields NaN rather than 0, even when shield actions
                // were recorded.
                if (specialAction == null)
                {
                    return float.NaN;
                }

                totalRageActivations = specialAction.triggerCount;

                specialAction = gameplayStats.GetGameplayStat("RageShield") as SpecialActionStats;
                if (specialAction != null)
                {
                    value += specialAction.triggerCount;
                }
                specialAction = gameplayStats.GetGameplayStat("ShieldTeamwork") as SpecialActionStats;
                if (specialAction != null)
                {
                    // Teamwork triggers count double, so one teamwork trigger weighs the same as
                    // two RageShield triggers.
                    value += specialAction.triggerCount * 2;
                }
                // The sum is divided by the total rage activations whenever there are any. Example:
                // (2 + 1×2) / 4 = 1.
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
