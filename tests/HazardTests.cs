using System.Linq;
using TalviNix.Game;
using TalviNix.Start;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The arena's hazards a human boss sets off in a Boss vs Vikings match, played on typed lines.</summary>
    public class HazardTests : GameAtMenu
    {
        [Fact]
        public void AHumanBossSetsOffTheArenaHazardsWhichHurtTheHeroes()
        {
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && GameState<GameStateLobby>.Instance.IsReady, 600));
            PlayerInput.Handle("!JoinBoss");
            Host.RunSeconds(1f);
            _Type("AddRandomHeroBot", "AddRandomHeroBot", "StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.True(BossPlayer.instance.character.RoomPlayer.IsHuman());

            // Its rage full (the activator's cost) and the hazards' cooldown (10 s) passed, the idle boss sets them off.
            _Type("EnrageBoss");
            Host.RunSeconds(11f);
            float life = PlayerEntity.allHeroPlayers.Sum(h => h.AvatarState.HitPoints);
            Assert.Equal(PlayerEntity.allHeroPlayers.Sum(h => h.AvatarState.MaxHitPoints), life);
            PlayerInput.Handle("!BossHazardsActivation");
            Host.RunSeconds(4f);
            Assert.True(PlayerEntity.allHeroPlayers.Sum(h => h.AvatarState.HitPoints) < life);
            Assert.False(((BossAvatar)BossPlayer.instance.AvatarState.avatar).HazardActivator.CanBeUsed);

            _Type("EndGame 0");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP && GameState<GameStateLobby>.IsActive, 60 * 20));
            Assert.Empty(_exceptions);
        }
    }
}
