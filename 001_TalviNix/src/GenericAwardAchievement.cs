/*
 * Achievement asset for a random-default generic award. It watches the title of the award's first
 * default entry for the top scorer's faction.
 */
using TalviNix.StatsAndAwards;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "GenericAwardAchievement",
        menuName = "TalviNix/Config/Achievements/GenericAwardAchievement")]
    public class GenericAwardAchievement : AwardAchievement
    {
        /// <summary>
        /// Faction set in the asset; NONE unless changed there.
        /// </summary>
        public PlayerFaction faction = PlayerFaction.NONE;

        public override void Setup()
        {
            _faction = faction;
            // The configured award must be a GenericAward_RandomDefault with at least one default
            // entry, or the cast or the index throws.
            Title = ((GenericAward_RandomDefault) award).defaultAwards[0].title;
            // Runs after the assignment above, so _faction ends up as award.PlayerFaction.
            base.Setup();
        }

        public override void CheckTriggerCondition(AwardDataReadable award)
        {
            // Same gate as the base class: a mode value not handled below leaves this false.
            var modeAllowed = false;
            switch (this.modeType)
            {
                case OnlineMode.ONLINE_ONLY:
                    modeAllowed = GameManagers.ModeManager.IsOnlineMode();
                    break;
                case OnlineMode.LOCAL_ONLY:
                    modeAllowed = !GameManagers.ModeManager.IsOnlineMode();
                    break;
                case OnlineMode.DONT_CARE:
                    modeAllowed = true;
                    break;
            }

            if (modeAllowed &&
                GameManagers.Score.GetTopScorePlayer().Faction == this._faction &&
                award.title.CompareTo(_awardTitle) == 0)
            {
                GameManagers.Platform.Achievements.Trigger(achievementNameId);
            }
        }
    }
}
