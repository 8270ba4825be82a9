using TalviNix.UI;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>A custom Boss vs Vikings game, launched from the main menu's launcher of the custom mode item.</summary>
    public class CustomGameTests : GameAtMenu
    {
        [Fact]
        public void ACustomGamesParametersSetInItsLobbyAreThoseItsMatchPlaysWith()
        {
            _Type("PlayMode BossVsVikingsCustom");
            Assert.True(Host.RunUntil(() => Menu<CustomGameMenu>.IsOpen(), 600));
            Assert.Equal(MatchManager.State.NONE, _State);
            _Type("SetInt Game HeroLivesCount 3");
            Assert.Equal("3", _log[_log.Count - 1]);

            // Applying the custom game menu closes it and opens the lobby, which fills its slots with bots.
            Assert.True(Start.PlayerInput.Click("CustomGameApply"));
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP && GameManagers.Room.GetPlayerCount() == 5, 600));
            _Type("StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));

            Assert.Equal(3, ((BossVsVikingsMode)GameManagers.Match.Mode).LifePoolCount);
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP, 60 * 60 * 5));
        }
    }
}
