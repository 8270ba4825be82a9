/*
 * Scores the balance between melee and ranged rage gain as (melee - ranged) / (melee + ranged);
 * totalMeleeRage ends up holding both amounts. For example, 30 melee and 10 ranged give 30/40 -
 * 10/40 = 0.5. If the player has no stats, or either the RageGainedMelee or RageGainedRanged stat
 * is missing, the result is 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_VikingClassRageGain", menuName = "TalviNix/Config/Awards/BossAward_VikingClassRageGain")]
  public class BossAward_VikingClassRageGain : BossAwardPolarized
  {
    protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
    {
      float totalMeleeRage = 0;
      float totalRangedRage = 0;
      float meleeRage = 0;
      var currPlayerStats = stats.playerStats.Find(p   => p.Player == player);
      if (currPlayerStats != null)
      {
        var rageCount = currPlayerStats.GetGameplayStat("RageGainedMelee") as SpecialCounterStats;
        if (rageCount != null)
        {
          totalMeleeRage += rageCount.amount;
          meleeRage += rageCount.amount;
        }
        else { return 0f; }
        rageCount = currPlayerStats.GetGameplayStat("RageGainedRanged") as SpecialCounterStats;
        if (rageCount != null)
        {
          totalMeleeRage += rageCount.amount;
          totalRangedRage += rageCount.amount;
        }
        else { return 0f; }
        return meleeRage / totalMeleeRage - totalRangedRage / totalMeleeRage;
      }

      return 0f;
    }

  }
}
