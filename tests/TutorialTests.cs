using System.Collections.Generic;
using TalviNix.Start;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The tutorial, launched in the game started as the start program starts it.</summary>
    public class TutorialTests : GameAtMenu
    {
        private int _Index(string change) => _log.IndexOf("[Match] Changing state from " + change);

        [Fact]
        public void TheVikingChapterIsPlayedThroughItsLessonAndPracticeMatchToTheEndAndBackToTheMenu()
        {
            GameHost.TypeLine("PlayChapter HERO 0");
            Assert.Contains("No tutorial chapters menu present", _log);

            GameHost.TypeLine("PlayMode Tutorial");
            Assert.True(Host.RunUntil(() => TutorialChaptersMenu.IsOpen(), 3600));
            Assert.Equal(MatchManager.State.WAIT, GameManagers.Match.GetState());

            // The chapters menu's first viking chapter.
            GameHost.TypeLine("PlayChapter HERO 0");
            Assert.True(Host.RunUntil(() => _Index("COUNTDOWN to PLAY") >= 0, 3600));
            Assert.True(_Index("WAIT to PLAY") < _Index("PLAY to WAIT") && _Index("PLAY to WAIT") < _Index("WAIT to COUNTDOWN"));
            Assert.Single(PlayerEntity.allHeroPlayers);
            Assert.False(PlayerEntity.allHeroPlayers[0].character.RoomPlayer.IsBot());
            Assert.True(BossPlayer.instance.character.RoomPlayer.IsBot());

            GameHost.TypeLine("EndGame 0");
            Assert.True(Host.RunUntil(() => TutorialFinishMenu.IsOpen(), 3600));
            Assert.Equal(MatchManager.State.END, GameManagers.Match.GetState());
            Assert.Equal(MatchMode.MatchResult.HERO_WIN, GameManagers.Match.Mode.Result);

            // The finish menu's exit button.
            TutorialFinishMenu.Instance.OnExit();
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));
            Assert.Empty(PlayerEntity.allHeroPlayers);
        }
    }
}
