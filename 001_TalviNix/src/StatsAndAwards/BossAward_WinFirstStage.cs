/*
 * Grants a boss player a single fixed-score award when the match result is BOSS_WIN and the player
 * has no Upgrade stat. Initialise returns AwardDataOut.Default when the player has no stats or
 * either condition fails. Otherwise its result carries absoluteValue as a personal, non-unique
 * score, with both indices set to idxOffset.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
  [CreateAssetMenu(fileName = "BossAward_WinFirstStage", menuName = "TalviNix/Config/Awards/BossAward_WinFirstStage")]
  public class BossAward_WinFirstStage : PlayerAwardBase
  {
    [SerializeField, ReadOnly] protected PlayerFaction _playerFaction = PlayerFaction.NONE;
    public override PlayerFaction PlayerFaction => PlayerFaction.BOSS;
    public override int ContainedAwardsCount => 1;

    public float absoluteValue = 0.5f;

    public AwardProperties awardData;
    /// <summary>
    /// ContainedAwardsCount is 1, so this returns the same awardData icon, title and description
    /// for any idx.
    /// </summary>
    public override AwardDataReadable GetAwardDataFromIdx(int idx)
    {
      return new AwardDataReadable(){
        icon            = awardData.icon,
        title           = awardData.title,
        description     = awardData.description,
      };
    }

    public override AwardDataOut Initialise(ref PlayerStatsCollection playerStatsCollection, IGameRoomPlayer player, int idxOffset)
    {
      var currPlayerStats = playerStatsCollection.playerStats.Find(s   => s.Player == player);
      if (currPlayerStats == null)
      {
        return AwardDataOut.Default;
      }
      var upgradeDone = currPlayerStats.GetGameplayStat("Upgrade");
      // Only the presence of an Upgrade stat is checked, not its contents.
      if (upgradeDone == null && playerStatsCollection.result == MatchMode.MatchResult.BOSS_WIN)
      {
        return new AwardDataOut()
        {
          score             = absoluteValue,
          personalScore     = true,
          description       = awardData.description,
          title             = awardData.title,
          generatedIdx      = idxOffset,
          unique            = false,
          awardGeneratorIdx = idxOffset,
        };
      }
      return AwardDataOut.Default;
    }
  }
}
