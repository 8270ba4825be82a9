/*
 * Rates a hero's rage use as RageActivation count minus RageFail count. Missing stats count as 0,
 * and a player absent from the stats gets 0.
 */
using UnityEngine;


namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_GeneralRageUse", menuName = "TalviNix/Config/Awards/VikingAward_GeneralRageUse")]
    public class VikingAward_GeneralRageUse : VikingAwardPolarized
    {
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
                float value = 0;
                SpecialActionStats special;
                // Example: 5 activations and 2 fails give 3. With RageFail present and
                // RageActivation missing, the result is negative.
                special = gameplayStats.GetGameplayStat("RageActivation") as SpecialActionStats;
                if (special != null)
                {
                    value += special.triggerCount;
                }
                special = gameplayStats.GetGameplayStat("RageFail") as SpecialActionStats;
                if (special != null)
                {
                    value -= special.triggerCount;
                }
                return value;
            }
            return 0;
        }
    }
}
