/*
 * Scores a player by the sum of their multikill counters over their kill count, minus targetRatio;
 * counters of 2 and 3 against 10 kills give 5/10 - 0.5 = 0. Without player stats, a Multikill stat
 * or a KillCount stat, the result is 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_Multikills", menuName = "TalviNix/Config/Awards/BossAward_Multikills")]
  public class BossAward_Multikills : BossAwardPolarized
  {
    public float targetRatio = 0.5f;
    protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
    {
      var currPlayerStats = stats.playerStats.Find(p   => p.Player == player);
      if (currPlayerStats != null)
      {
        var multikillStats = currPlayerStats.GetGameplayStat("Multikill") as MultikillStats;
        var killCount = currPlayerStats.GetGameplayStat("KillCount") as SpecialActionStats;
        if (killCount != null && multikillStats != null)
        {
          float totalKills = 0;
          foreach(int multiKillCounter in multikillStats.multikills)
          {
            totalKills += multiKillCounter;
          }

          return totalKills / killCount.triggerCount - targetRatio;
        }
        return 0f;
      }
      return 0f;
    }
  }
}
