using TalviNix.Game;
using TalviNix.Start;
using TalviNix.UI;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The campaign's intro played from the main menu's campaign button: its story, then its chapters.</summary>
    public class IntroChapterTests : GameAtMenu
    {
        /// <summary>A match is on and in PLAY.</summary>
        private static bool _Playing() => GameManagers.Match != null && _State == MatchManager.State.PLAY;

        /// <summary>
        /// The story's Continue (shown after its cutscene's minimum duration) leads to the first chapter; a pad's right
        /// stick held toward the boss aims the hero's bow and shoots, and the pad's respawn button brings the hero back
        /// while the life pool lasts, until the boss dies; the next chapter is then saved and played. The pause's main menu
        /// ends it.
        /// </summary>
        [Fact]
        public void TheStoryLeadsToTheFirstChapterWhichHeldShotsWinAndThenToTheNext()
        {
            _Play("@Campaign");
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<CanvasCutsceneFader>()?.skipButton.gameObject.activeInHierarchy == true, 60 * 20));
            _Play("@Continue");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.Equal(1, GameManagers.Progression.Campaign.CurrentChapter);

            _Play("!Plug", "!Pad Right Stick Y=1");
            for (int second = 0; second < 120 && _State == MatchManager.State.PLAY; second++) _Play("!Pad Button West");
            Assert.Equal(MatchMode.MatchResult.HERO_WIN, GameManagers.Match.Mode.Result);
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.Equal(2, GameManagers.Progression.Campaign.CurrentChapter);
            Assert.Empty(_exceptions);
            _Play("!Pad Right Stick Y=0", "!UIGlobalBack", "@MainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 60 * 10));
        }

        /// <summary>
        /// The last chapter (the console's ResetCampaign saves it) won finishes the campaign: back at the menu, the
        /// campaign's button offers its replay, whose Replay plays the campaign again from its story.
        /// </summary>
        [Fact]
        public void TheLastChapterWonFinishesTheCampaignWhoseReplayPlaysItFromItsStory()
        {
            _Play("ResetCampaign 3", "@Campaign");
            Assert.True(Host.RunUntil(_Playing, 60 * 60));
            _Play("!Plug", "!Pad Right Stick Y=1");
            for (int second = 0; second < 120 && _Playing(); second++) _Play("!Pad Button West");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 60 * 10));
            Assert.True(GameManagers.Progression.Campaign.Current.Finished);

            _Play("!Pad Right Stick Y=0", "@Back", "@Campaign");
            Assert.True(Menu<ReplayCampaignMenu>.IsOpen());
            _Play("@Replay");
            Assert.True(Host.RunUntil(() => _InSetup() && Menu<CutscenePanel>.IsOpen(), 60 * 10));
            Assert.Equal(0, GameManagers.Progression.Campaign.CurrentChapter);
            Assert.Empty(_exceptions);
        }
    }
}
