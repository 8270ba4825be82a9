/*
 * Scores how much of a player's damage taken came from minions, as the minion share minus the
 * share from everything else. That equals (2 times minion - total) / total.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_MinionDamageTaken", menuName = "TalviNix/Config/Awards/BossAward_MinionDamageTaken")]
  public class BossAward_MinionDamageTaken : BossAwardPolarized
  {
    protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
    {
      float minionDamageTaken = 0;
      float totalDamageTaken = 0;
      var currPlayerStats = stats.playerStats.Find(p   => p.Player == player);
      if (currPlayerStats != null)
      {
        var damageTakenStat = currPlayerStats.GetGameplayStat("MinionDamageTaken") as DamageTakenStat;
        if (damageTakenStat != null)
        {
          minionDamageTaken += damageTakenStat.damageTaken; 
          totalDamageTaken  += damageTakenStat.damageTaken;
        }
        // At this point the total still equals the minion damage, so a player with no minion
        // damage scores 0 before the other stats are read.
        if (totalDamageTaken <= 0) { return 0; }
        // Each later stat found adds to totalDamageTaken.
        damageTakenStat = currPlayerStats.GetGameplayStat("DirectDamageTaken") as DamageTakenStat;
        if (damageTakenStat != null) { totalDamageTaken += damageTakenStat.damageTaken; }
        damageTakenStat = currPlayerStats.GetGameplayStat("HazardsDamageTaken") as DamageTakenStat;
        if (damageTakenStat != null) { totalDamageTaken += damageTakenStat.damageTaken; }

        // For example, 45 minion, 10 direct and 5 hazard damage give 45/60 - 15/60 = 0.5.
        return minionDamageTaken / totalDamageTaken - (totalDamageTaken - minionDamageTaken) / totalDamageTaken;
      }
      return 0;
    }
  
  }
}
