using System.Linq;
using TalviNix.Game;
using TalviNix.Start;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The campaign's intro chapters, started from the main menu's campaign button and readied by the player.</summary>
    public class IntroChapterTests : GameAtMenu
    {
        /// <summary>The single-player state is active and its (live) match is in SETUP.</summary>
        private static bool _InSetup() => GameState<GameStateModeLaunch>.IsActive && GameManagers.Match is LocalMatchManager match
            && match != null && match.GetState() == MatchManager.State.SETUP;

        private void _StartChapter()
        {
            _Play("@Campaign");
            Assert.True(Host.RunUntil(() => _InSetup() && GameManagers.Room.GetPlayerCount() == 2, 60 * 10));
            _Type("PlayMapIdx 0");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
        }

        /// <summary>
        /// The chapter is fought to its end; each time the hero dies, the player presses the respawn action (the HUD's
        /// respawn button), which brings the hero back while the chapter's life pool lasts.
        /// </summary>
        private static void _FightUntilTheEnd()
        {
            for (int second = 0; second < 600 && _State != MatchManager.State.END; second++)
            {
                Host.RunSeconds(1f);
                PlayerInput.Press("UIPlayerRespawn");
            }
            Assert.Equal(MatchManager.State.END, _State);
        }

        [Fact]
        public void AChapterIsLostToTheBosssAIAndPlayedAgain()
        {
            _StartChapter();
            Assert.Equal(0, GameManagers.Progression.Campaign.CurrentChapter);

            _FightUntilTheEnd();
            Assert.Equal(MatchMode.MatchResult.BOSS_WIN, GameManagers.Match.Mode.Result);
            Assert.True(Host.RunUntil(_InSetup, 60 * 20));
            Assert.Equal(0, GameManagers.Progression.Campaign.CurrentChapter);
        }
    }
}
