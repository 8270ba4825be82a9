/*
 * Scores HealDelivered as a share of HealDelivered plus RegenLost, minus targetRatio; 30 delivered
 * and 10 lost give 30/40 - 0.5 = 0.25. With no player stats or no HealDelivered stat, the result
 * is 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_Regen", menuName = "TalviNix/Config/Awards/BossAward_Regen")]
  public class BossAward_Regen : BossAwardPolarized
  {
    public float targetRatio = 0.5f;
    protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
    {
      var currPlayerStats = stats.playerStats.Find(p   => p.Player == player);
      float regenLost = 0;
      float healInflicted = 0;

      if (currPlayerStats != null)
      {
        var rageLost = currPlayerStats.GetGameplayStat("RegenLost") as SpecialCounterStats;
        var healInflictedStat = currPlayerStats.GetGameplayStat("HealDelivered") as SpecialCounterStats;
        if (healInflictedStat != null) 
        { 
          healInflicted += healInflictedStat.amount;
          // A missing RegenLost stat counts as 0, so any delivered healing then scores 1 -
          // targetRatio.
          if (rageLost != null) { regenLost = rageLost.amount; }
        }
        else { return 0f; }
        return healInflicted / (regenLost + healInflicted) - targetRatio;
      }
      return 0f;
    }

  }
}
