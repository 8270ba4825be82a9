/*
 * Counts a hero's successful combo and teamwork actions as the sum of trigger counts from six
 * named special-action stats. Any missing stat adds nothing. A player absent from the stats gets
 * 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_Combos", menuName = "TalviNix/Config/Awards/VikingAward_Combos")]
    public class VikingAward_Combos : VikingAwardPolarized
    {
        private void OnEnable()
        {
            // Each time the asset is enabled, the inherited faction field is set to HERO.
            _playerFaction = PlayerFaction.HERO;
        }

        protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
        {
            // List.Find returns the first entry for this player, or null when none exists.
            PlayerGameplayStats gameplayStats = stats.playerStats.Find(p => p.Player == player);
            if (gameplayStats != null)
            {
                return GetSuccessfulCombos(gameplayStats);
            }
            return 0;
        }

        /// <summary>
        /// Sums as int, and GetPlayerValue widens the result to float. Example: 2 ShieldTeamwork, 1
        /// RopeCombo and 3 HealTeamwork, with the others absent, gives 6.
        /// </summary>
        private int GetSuccessfulCombos(PlayerGameplayStats gameplayStats)
        {
            int value = 0;
            SpecialActionStats special;
            // A stat whose type is not SpecialActionStats becomes null under the as cast and is
            // skipped like a missing one.
            special = gameplayStats.GetGameplayStat("ShieldTeamwork") as SpecialActionStats;
            if (special != null)
            {
                value += special.triggerCount;
            }
            special = gameplayStats.GetGameplayStat("RopeCombo") as SpecialActionStats;
            if (special != null)
            {
                value += special.triggerCount;
            }
            special = gameplayStats.GetGameplayStat("PoisonCombo") as SpecialActionStats;
            if (special != null)
            {
                value += special.triggerCount;
            }
            special = gameplayStats.GetGameplayStat("BlowCombo") as SpecialActionStats;
            if (special != null)
            {
                value += special.triggerCount;
            }
            special = gameplayStats.GetGameplayStat("HealTeamwork") as SpecialActionStats;
            if (special != null)
            {
                value += special.triggerCount;
            }
            special = gameplayStats.GetGameplayStat("BerserkTeamwork") as SpecialActionStats;
            if (special != null)
            {
                value += special.triggerCount;
            }
            return value;
        }
    }
}
