using System.Linq;
using TalviNix.Game;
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
            _Type("PlayCurrentCampaign");
            Assert.True(Host.RunUntil(() => _InSetup() && GameManagers.Room.GetPlayerCount() == 2, 60 * 10));
            _Type("PlayMapIdx 0");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
        }

        [Fact]
        public void AChapterIsLostToTheBosssAIAndPlayedAgain()
        {
            _StartChapter();
            Assert.Equal(0, GameManagers.Progression.Campaign.CurrentChapter);

            Assert.True(Host.RunUntil(() => _State == MatchManager.State.END, 60 * 60 * 3));
            Assert.Equal(MatchMode.MatchResult.BOSS_WIN, GameManagers.Match.Mode.Result);
            Assert.True(Host.RunUntil(_InSetup, 60 * 20));
            Assert.Equal(0, GameManagers.Progression.Campaign.CurrentChapter);
        }

        [Fact]
        public void AWonChapterSavesTheNextOneWhichIsThenPlayedOnItsArena()
        {
            _StartChapter();
            PlayerEntity hero = PlayerEntity.allHeroPlayers.Single();
            // The hero's hits (the boss upgrades halfway).
            AvatarState boss = BossPlayer.instance.avatarState;
            Assert.True(Host.RunUntil(() => boss.ReceiveDamage(hero.Id, 400f, DamageType.PrimaryAttack) >= 0f && _State == MatchManager.State.END, 60 * 20));
            Assert.Equal(MatchMode.MatchResult.HERO_WIN, GameManagers.Match.Mode.Result);
            Assert.True(Host.RunUntil(_InSetup, 60 * 20));
            Assert.Equal(1, GameManagers.Progression.Campaign.CurrentChapter);

            _Type("PlayMapIdx 0");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.Single(PlayerEntity.allHeroPlayers);
            Assert.DoesNotContain(_log, m => m.StartsWith("Spawn points of type"));
            Assert.DoesNotContain(_exceptions, m => !m.StartsWith("System.TypeLoadException"));
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.END, 60 * 60 * 3));
            Assert.True(Host.RunUntil(_InSetup, 60 * 20));
        }
    }
}
