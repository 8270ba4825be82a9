/*
 * Scores a player's melee hit accuracy from the MeleeAttack stat against targetRatio; an accuracy
 * of 0.7 gives 0.7 - 0.5 = 0.2. With no stats, no MeleeAttack stat or zero attempts, the result is
 * 0.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_MeleeAccuracy", menuName = "TalviNix/Config/Awards/BossAward_MeleeAccuracy")]
  public class BossAward_MeleeAccuracy : BossAwardPolarized
  {
    public float targetRatio = 0.5f;
    protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
    {
      float ratio = 0f;
      var currPlayerStats = stats.playerStats.Find(p   => p.Player == player);
      if (currPlayerStats != null)
      {
        var attackActions = currPlayerStats.GetGameplayStat("MeleeAttack") as DamageDealtStat;
        if (attackActions != null)
        {
          ratio += attackActions.GetHitAccuracy();
          if (attackActions.attempts > 0) { return ratio - targetRatio; }
        }
      }
      return 0f;
    }

  }
}
