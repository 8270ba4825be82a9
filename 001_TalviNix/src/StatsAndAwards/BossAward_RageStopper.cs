/*
 * Scores the rage heroes lost against the rage they gained from melee and ranged hits, summed over
 * all hero-faction players, minus targetRatio. For example, 30 lost against 40 melee and 20 ranged
 * gives 30/60 - 0.5 = 0. When heroes gained no rage, the result is 0, which also avoids dividing
 * by zero.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_RageStopper", menuName = "TalviNix/Config/Awards/BossAward_RageStopper")]
  public class BossAward_RageStopper : BossAwardPolarized
  {
    public float targetRatio = 0.5f;
    protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
    {
      float sumRageGained = 0;
      float rageLostCount = 0;
      foreach(var ps in stats.playerStats)
      {
        if (ps.Player.Faction == PlayerFaction.HERO)
        {
          SpecialCounterStats rageStats = ps.GetGameplayStat("RageLost") as SpecialCounterStats;
          if (rageStats != null)
          {
            rageLostCount += rageStats.amount;
          }

          rageStats = ps.GetGameplayStat("RageGainedMelee") as SpecialCounterStats;
          if (rageStats != null)
          {
            sumRageGained += rageStats.amount;
          }
          rageStats = ps.GetGameplayStat("RageGainedRanged") as SpecialCounterStats;
          if (rageStats != null)
          {
            sumRageGained += rageStats.amount;
          }
        }
      }

      if (sumRageGained != 0) { return rageLostCount / sumRageGained - targetRatio; }

      return 0f;
    }

  }
}
