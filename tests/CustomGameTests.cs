using TalviNix.Start;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>A custom Boss vs Vikings game, launched from the main menu's launcher of the custom mode item.</summary>
    public class CustomGameTests : GameAtMenu
    {
        [Fact]
        public void ACustomGameIsSetByItsTabsJoinedReadiedVotedAndPlayedWithItsAwardsSkipped()
        {
            _Play("@Play", "@BossVsVikingsCustom");
            Assert.True(Host.RunUntil(() => Menu<CustomGameMenu>.IsOpen(), 600));
            Assert.Equal(MatchManager.State.NONE, _State);
            // The boss's tab and the vikings' set a weak boss (a tenth of its hit points) and three lives; back drops them.
            _Play("@BossTab", "@BossHitPoints=0.1", "@VikingTab", "@VikingLives=3", "@CustomGameBack");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP && GameManagers.Room.GetPlayerCount() == 5, 600));
            Assert.Equal(1000f, MatchMode.Parameters.GetPlayerParameters(PlayerFaction.BOSS, 1).hitPoints);
            Assert.Equal(10, MatchMode.Parameters.heroLifePoolCount);

            // The lobby's button opens the menu again; applying it keeps them, so that the bots end the match soon.
            _Play("@CustomGame", "@BossTab", "@BossHitPoints=0.1", "@VikingTab", "@VikingLives=3", "@CustomGameApply");
            Assert.True(Menu<LobbyMenu>.Instance.IsActive);
            // The local player takes a bot's place, readies and votes.
            _Play("!JoinHero", "!UIPlayerSubmit");
            Assert.NotNull(GameManagers.Room.FindLocalPlayer(p => !p.IsBot()));
            Assert.True(Menu<MapSelectionMenu>.IsOpen());
            _Play("", "!UIPlayerUp");
            Assert.Equal(0, GameManagers.Room.FindLocalPlayer(p => !p.IsBot()).Vote);
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            var hud = (MatchHudLocal)Menu<GameHUD>.Instance;
            Assert.Equal("100/100", hud.GetComponentInChildren<WidgetBossLifeBar>().lifeText.text);
            Assert.Equal("3", hud.lifePoolCount.text);

            Assert.True(Host.RunUntil(() => Menu<AwardsMenu>.IsOpen(), 60 * 60));
            _Play("@Skip");
            Assert.True(Host.RunUntil(() => Menu<LobbyMenu>.Instance.IsActive, 60 * 3));
            Assert.Equal(MatchManager.State.SETUP, _State);
            Assert.DoesNotContain(_log, m => m.StartsWith("[MENU] No"));
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void ABotsOnlyCustomGameEndsAsItsBossLeavesADeadVikingForALivingOne()
        {
            _Play("@Play", "@BossVsVikingsCustom");
            Assert.True(Host.RunUntil(() => Menu<CustomGameMenu>.IsOpen(), 600));
            // A boss of three times its hit points, vikings of two lives: the lobby fills with bots.
            _Play("@BossTab", "@BossHitPoints=3", "@VikingTab", "@VikingLives=2", "@CustomGameApply", "StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));

            // While a hero lives, the boss's target (a hero's player) is dead no longer than its aggro sensor takes to see
            // it, and the match soon ends; a boss kept by a dead viking's body stood there while the others lived.
            var target = (AIObjectProperty)AIAgent.Get(BossPlayer.instance.character.RoomPlayer).GetProperty("Target");
            float deadSince = 0f, longest = 0f;
            bool Alive(PlayerEntity p) => p.AvatarState.CurrentState == AvatarState.State.Alive;
            Assert.True(Host.RunUntil(() =>
            {
                if (!target.Value || Alive(target.Value.GetComponent<PlayerEntity>()) || !PlayerEntity.allHeroPlayers.Exists(Alive)) deadSince = Time.time;
                longest = Mathf.Max(longest, Time.time - deadSince);
                return _State == MatchManager.State.END;
            }, 60 * 30));
            Assert.InRange(longest, 0f, 1f);
        }
    }
}
