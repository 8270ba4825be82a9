using TalviNix.Game;
using TalviNix.Start;
using TalviNix.UI;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The campaign's intro reached from the main menu's campaign button, its story skipped, its chapter lost and reset.</summary>
    public class BossVsVikingsIntroTests : GameAtMenu
    {
        /// <summary>
        /// The campaign starts with its story; the story's pause skips it to the first chapter; the idle hero's chapter
        /// is lost to the boss's AI, which leads through the story scene to the same chapter played again; the pause's main
        /// menu ends it.
        /// </summary>
        [Fact]
        public void TheStorysSkipLeadsToTheChapterWhichLostIsPlayedAgain()
        {
            _Play("@Campaign");
            Assert.True(Host.RunUntil(() => _InSetup() && Menu<CutscenePanel>.IsOpen(), 60 * 10));
            Assert.IsType<BossVsVikingsIntroMode>(GameManagers.Match.Mode);
            Assert.Equal(0, GameManagers.Progression.Campaign.CurrentChapter);

            // Once the panel has faded in, its cutscene plays (its fader made), which the story's pause skips.
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<CanvasCutsceneFader>() != null, 60 * 10));
            _Play("!System UIGlobalBack");
            Assert.True(Menu<IntroStoryPauseMenu>.IsOpen());
            _Play("@Skip");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.False(Menu<CutscenePanel>.IsOpen());
            Assert.Equal(1, GameManagers.Progression.Campaign.CurrentChapter);
            Assert.NotNull(BossPlayer.instance);

            // The player brings the idle hero back after each death (the respawn action) until the life pool is spent.
            for (int second = 0; second < 300 && _State != MatchManager.State.END; second++) _Play("!UIPlayerRespawn");
            Assert.Equal(MatchMode.MatchResult.BOSS_WIN, GameManagers.Match.Mode.Result);
            Assert.True(Host.RunUntil(() => MenuManager.Instance is IntroStoryMenuManager, 60 * 20));
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.Equal(1, GameManagers.Progression.Campaign.CurrentChapter);

            _AssertStateChanges("NONE to SETUP", "SETUP to LOAD", "LOAD to INIT", "INIT to READY", "READY to COUNTDOWN",
                "COUNTDOWN to PLAY", "PLAY to END", "END to RESET", "RESET to SETUP", "SETUP to LOAD");
            _Play("!UIGlobalBack", "@MainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 60 * 10));
        }

        [Fact]
        public void ResetIntroGoesBackToTheMenuWithTheCampaignAtItsStory()
        {
            _Play("@Campaign");
            Assert.True(Host.RunUntil(_InSetup, 60 * 10));
            _Play("ResetCampaign 1");
            Assert.Equal(1, GameManagers.Progression.Campaign.CurrentChapter);

            _Type("ResetIntro");
            Assert.True(GameState<GameStateMenu>.IsActive);
            Assert.Equal(0, GameManagers.Progression.Campaign.CurrentChapter);
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 60 * 10));
        }
    }
}
