/*
 * Rates a hero's rope gadget use as RageRope count plus twice the RopeCombo count, divided by the
 * RageActivation count when that count is above zero. A player whose GadgetType differs from
 * ropeId, or who has no RageActivation stat, gets NaN. A player absent from the stats gets 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_RopeUse", menuName = "TalviNix/Config/Awards/VikingAward_RopeUse")]
    public class VikingAward_RopeUse : VikingAwardPolarized
    {
        /// <summary>
        /// Public, so a serialized value on the asset replaces this default when compared with
        /// GadgetType.
        /// </summary>
        public int ropeId = 4;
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
                if ((gameplayStats.GadgetType) != ropeId)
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

                specialAction = gameplayStats.GetGameplayStat("RageRope") as SpecialActionStats;
                if (specialAction != null)
                {
                    value += specialAction.triggerCount;
                }
                specialAction = gameplayStats.GetGameplayStat("RopeCombo") as SpecialActionStats;
                if (specialAction != null)
                {
                    // Example: 2 RageRope and 2 RopeCombo over 3 activations gives (2 + 4) / 3 =
                    // 2. With 0 activations the raw 6 is returned.
                    value += specialAction.triggerCount * 2;
                }
                // The sum is divided by activations when there are any.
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
