/*
 * Rates a hero's dodging as the share of perfect evades among evades: the PerfectEvade count
 * divided by the Evade count. The value is 0 when there is no Evade stat or no stats entry for the
 * player.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "VikingAward_DodgeEfficiency", menuName = "TalviNix/Config/Awards/VikingAward_DodgeEfficiency")]
    public class VikingAward_DodgeEfficiency : VikingAwardPolarized {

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
                var special = gameplayStats.GetGameplayStat("Evade") as SpecialActionStats;
                if(special != null)
                {
                    int normalEvades = special.triggerCount;
                    // A missing PerfectEvade stat leaves the numerator at 0.
                    special = gameplayStats.GetGameplayStat("PerfectEvade") as SpecialActionStats;
                    int perfectEvades = 0;
                    if (special != null)
                    {
                        perfectEvades = special.triggerCount;
                    }
                    // The float cast makes this real division. Example: 3 perfect out of 6 evades
                    // gives 0.5.
                    return (float)perfectEvades / normalEvades;
                }
            }
            return 0;
        }
    }
}
