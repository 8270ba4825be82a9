using System.Collections.Generic;
using TalviNix.Game;
using TalviNix.Start;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The campaign's intro, typed into the console of the game started as the start program starts it.</summary>
    public class BossVsVikingsIntroTests : GameAtMenu
    {
        /// <summary>The single-player state is active and its (live) match is in SETUP.</summary>
        private static bool _InSetup() => GameState<GameStateModeLaunch>.IsActive && GameManagers.Match is LocalMatchManager match
            && match != null && match.GetState() == MatchManager.State.SETUP;

        [Fact]
        public void TheCampaignsChapterIsPlayedFromTheMainMenuToItsEndAndThenPlayedAgain()
        {
            _Play("@Campaign");
            Assert.True(Host.RunUntil(() => _InSetup() && GameManagers.Room.GetPlayerCount() == 2, 60 * 10));
            Assert.IsType<BossVsVikingsIntroMode>(GameManagers.Match.Mode);

            GameHost.TypeLine("PlayMapIdx 0");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.NotNull(BossPlayer.instance);
            Assert.Single(PlayerEntity.allHeroPlayers);

            // The player brings the hero back after each death (the respawn action) until the life pool is spent.
            for (int second = 0; second < 300 && _State != MatchManager.State.END; second++)
            {
                Host.RunSeconds(1f);
                PlayerInput.Press("UIPlayerRespawn");
            }
            Assert.Equal(MatchMode.MatchResult.BOSS_WIN, GameManagers.Match.Mode.Result);
            Assert.True(Host.RunUntil(_InSetup, 60 * 20));

            _AssertStateChanges("NONE to SETUP", "SETUP to LOAD", "LOAD to INIT", "INIT to READY", "READY to COUNTDOWN",
                "COUNTDOWN to PLAY", "PLAY to END", "END to RESET", "RESET to SETUP");
        }

        [Fact]
        public void ResetIntroGoesToTheMenuAndReplaysTheCampaignFromItsFirstChapter()
        {
            _Play("@Campaign");
            Assert.True(Host.RunUntil(_InSetup, 60 * 10));
            GameHost.TypeLine("ResetCampaign 1");
            Assert.Equal(1, GameManagers.Progression.Campaign.CurrentChapter);

            GameHost.TypeLine("ResetIntro");
            Assert.True(GameState<GameStateMenu>.IsActive);
            Assert.Equal(0, GameManagers.Progression.Campaign.CurrentChapter);
            Assert.True(Host.RunUntil(_InSetup, 60 * 10));
        }
    }
}
