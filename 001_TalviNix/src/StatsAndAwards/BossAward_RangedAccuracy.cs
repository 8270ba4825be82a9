/*
 * Scores a player's ranged hit accuracy from the RangedAttack stat against targetRatio; an
 * accuracy of 0.3 gives 0.3 - 0.5 = -0.2. With no stats, no RangedAttack stat or zero attempts,
 * the result is 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_RangedAccuracy", menuName = "TalviNix/Config/Awards/BossAward_RangedAccuracy")]
  public class BossAward_RangedAccuracy : BossAwardPolarized
  {
    public float targetRatio = 0.5f;
    protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
    {
      float ratio = 0f;
      var currPlayerStats = stats.playerStats.Find(p   => p.Player == player);
      if (currPlayerStats != null)
      {
        var throwActions = currPlayerStats.GetGameplayStat("RangedAttack") as DamageDealtStat;
        if (throwActions != null)
        {
          ratio += throwActions.GetHitAccuracy();
          if (throwActions.attempts > 0) { return ratio - targetRatio; }
        }
        return 0f;
      }

      return 0f;
    }

  }
}
