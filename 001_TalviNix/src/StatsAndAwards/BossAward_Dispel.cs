/*
 * Scores a player by how many dispels they made beyond the debuffs all heroes landed, times
 * valuePerDispel. For example, 5 dispels against 3 hero debuffs give (5 - 3) times 0.5 = 1, and
 * fewer dispels than debuffs give a negative score. It returns 0 when the player has no stats or
 * no dispel stat.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_Dispel", menuName = "TalviNix/Config/Awards/BossAward_Dispel")]
  public class BossAward_Dispel : BossAwardPolarized
  {
    public float valuePerDispel = 0.5f;
    protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
    {
      int debuffMetric = 0;
      PlayerGameplayStats currPlayerStats = stats.playerStats.Find(p   => p.Player == player);
      // The player lookup comes before the hero loop, so a missing player returns without summing
      // any debuffs.
      if (currPlayerStats == null) { return 0f; }

      foreach(var ps in stats.playerStats)
      {
        if (ps.Player.Faction == PlayerFaction.HERO) { debuffMetric += GetSuccessfulDebuffs(ps); }
      }
      var dispelActions = currPlayerStats.GetGameplayStat("ModifierDispel") as SpecialActionStats;

      if (dispelActions == null) { return 0f; }
      return (dispelActions.triggerCount - debuffMetric) * valuePerDispel;
    }

    /// <summary>
    /// Adds up the trigger counts of four stats, RageRope, RopeCombo, PoisonCombo and RagePoison,
    /// skipping any the player lacks.
    /// </summary>
    private int GetSuccessfulDebuffs(PlayerGameplayStats gameplayStats)
    {
      int successfullDebuffCount = 0;
      var hitActions = gameplayStats.GetGameplayStat("RageRope") as SpecialActionStats;
      if (hitActions != null) { successfullDebuffCount += hitActions.triggerCount; }
      hitActions = gameplayStats.GetGameplayStat("RopeCombo") as SpecialActionStats;
      if (hitActions != null) { successfullDebuffCount += hitActions.triggerCount; }
      hitActions = gameplayStats.GetGameplayStat("PoisonCombo") as SpecialActionStats;
      if (hitActions != null) { successfullDebuffCount += hitActions.triggerCount; }
      hitActions = gameplayStats.GetGameplayStat("RagePoison") as SpecialActionStats;
      if (hitActions != null) { successfullDebuffCount += hitActions.triggerCount; }

      return successfullDebuffCount;
    }

  }
}
