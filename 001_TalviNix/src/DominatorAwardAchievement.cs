/*
 * Achievement asset for the boss award for winning the first stage. Its Setup fixes the faction to
 * BOSS and takes the title from that award's data, without calling base Setup.
 */
using TalviNix.StatsAndAwards;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "DominatorAwardAchievement",
        menuName = "TalviNix/Config/Achievements/DominatorAwardAchievement")]
    public class DominatorAwardAchievement : AwardAchievement
    {
        public BossAward_WinFirstStage bossAward;

        public override void Setup()
        {
            _faction = PlayerFaction.BOSS;
            Title = bossAward.awardData.title;
        }
    }
}
