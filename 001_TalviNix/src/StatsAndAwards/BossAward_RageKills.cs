/*
 * Scores a player by rage kills per rage activation, minus targetKillCount; 8 kills over 2
 * activations give 4 - 4 = 0. A missing RageActivation stat gives 0. Any RageFail stat, or a
 * missing RageKillCount stat, gives mediocreValue, which is -1 by default.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_RageKills", menuName = "TalviNix/Config/Awards/BossAward_RageKills")]
  public class BossAward_RageKills : BossAwardPolarized
  {
    public float targetKillCount = 4;
    public float mediocreValue = -1f;
    protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
    {
      var currPlayerStats = stats.playerStats.Find(p   => p.Player == player);
      if (currPlayerStats != null)
      {
        var killCount = currPlayerStats.GetGameplayStat("RageKillCount") as SpecialActionStats;
        var actionCount = currPlayerStats.GetGameplayStat("RageActivation") as SpecialActionStats;
        if (actionCount == null) { return 0f; }

        if (currPlayerStats.GetGameplayStat("RageFail") != null || killCount == null) { return mediocreValue; }

        return (float)killCount.triggerCount / actionCount.triggerCount - targetKillCount;
      }
      return 0f;
    }

  }
}
