using TalviNix.Start;
using TalviNix.UI;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>A custom Boss vs Vikings game, launched from the main menu's launcher of the custom mode item.</summary>
    public class CustomGameTests : GameAtMenu
    {
        [Fact]
        public void ACustomGameIsJoinedReadiedVotedAndPlayedWithItsParametersAndItsAwardsSkipped()
        {
            _Play("@Play", "@BossVsVikingsCustom");
            Assert.True(Host.RunUntil(() => Menu<CustomGameMenu>.IsOpen(), 600));
            Assert.Equal(MatchManager.State.NONE, _State);
            // A weak boss, so that the bots end the match soon.
            _Play("SetInt Game HeroLivesCount 3", "SetFloat BossParameters_Troll HitPoints 60", "SetFloat BossParameters_Troll MinHitPoints 60");

            // Applying the custom game menu closes it and opens the lobby, which fills its slots with bots.
            _Play("@CustomGameApply");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP && GameManagers.Room.GetPlayerCount() == 5, 600));
            Assert.True(Menu<LobbyMenu>.Instance.IsActive);
            // The local player takes a bot's place, readies and votes.
            _Play("!JoinHero", "!UIPlayerSubmit");
            Assert.NotNull(GameManagers.Room.FindLocalPlayer(p => !p.IsBot()));
            Assert.True(Menu<MapSelectionMenu>.IsOpen());
            _Play("", "!UIPlayerUp");
            Assert.Equal(0, GameManagers.Room.FindLocalPlayer(p => !p.IsBot()).Vote);
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.Equal(3, ((BossVsVikingsMode)GameManagers.Match.Mode).LifePoolCount);

            Assert.True(Host.RunUntil(() => Menu<AwardsMenu>.IsOpen(), 60 * 60));
            _Play("@Skip");
            Assert.True(Host.RunUntil(() => Menu<LobbyMenu>.Instance.IsActive, 60 * 3));
            Assert.Equal(MatchManager.State.SETUP, _State);
            Assert.DoesNotContain(_log, m => m.StartsWith("[MENU] No"));
            Assert.Empty(_exceptions);
        }
    }
}
