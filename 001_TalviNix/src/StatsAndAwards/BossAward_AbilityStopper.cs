/*
 * Scores a player by their ability shutdowns against the abilities all hero-faction players
 * activated, minus targetRatio; for example, 6 shutdowns against 8 activations give 0.75 - 0.5 =
 * 0.25. It returns 0 when the player has no stats or no shutdown stat, or when the heroes
 * activated nothing.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_AbilityStopper", menuName = "TalviNix/Config/Awards/BossAward_AbilityStopper")]
  public class BossAward_AbilityStopper : BossAwardPolarized
  {
    public float targetRatio = 0.5f;
    protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
    {
      int abilityCounter = 0;
      foreach(var ps in stats.playerStats)
      {
        if (ps.Player.Faction == PlayerFaction.HERO)
        {
          SpecialActionStats abilityStats = ps.GetGameplayStat("AbilityActivation") as SpecialActionStats;
          if (abilityStats != null)
          {
            abilityCounter += abilityStats.triggerCount;
          }
        }
      }

      var currPlayerStats = stats.playerStats.Find(p   => p.Player == player);
      if (currPlayerStats == null) { return 0; }

      var abilityShutdowns = currPlayerStats.GetGameplayStat("AbilityShutdown") as SpecialActionStats;
      if (abilityShutdowns == null) { return 0; }
      if (abilityCounter == 0) { return 0; }
      // The float cast keeps 6 / 8 from truncating to 0 in integer division.
      return (float)abilityShutdowns.triggerCount / abilityCounter - targetRatio;
    }

  }
}
