using System;
using System.Collections.Generic;
using System.Threading;
using TalviNix.Game;
using TalviNix.Start;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>A local Vikings vs Vikings match clicked from the play menu and typed into the console of the game started as the start program starts it.</summary>
    public class VikingsVsVikingsTests : GameAtMenu
    {
        private VikingsVsVikingsMode _Lobby()
        {
            _Play("@Play", "@VikingsVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && GameState<GameStateLobby>.Instance.IsReady, 600));
            Assert.Equal(MatchManager.State.SETUP, _State);
            return (VikingsVsVikingsMode)GameManagers.Match.Mode;
        }

        [Fact]
        public void AMatchOfBotsIsFoughtOnTheArenaFromTheLobbyToATeamsWinAndBackToTheLobby()
        {
            VikingsVsVikingsMode mode = _Lobby();
            _Type("AddRandomHeroBot", "AddVikingBot Hunter 2", "AddHeroBot Archer Blow", "AddRandomHeroBot");
            Assert.Equal(4, GameManagers.Room.GetPlayerCount());
            Assert.Equal(2, mode.GetPresentTeamsCount());

            _Type("StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.Equal(4, PlayerEntity.allHeroPlayers.Count);
            AvatarState first = PlayerEntity.allHeroPlayers[0].AvatarState, second = PlayerEntity.allHeroPlayers[1].AvatarState;
            Host.RunSeconds(1f);
            _Type("EnrageViking 0", "VikingAbility 1");
            Assert.Equal(first.maxRagePoints, first.RagePoints);
            Assert.Equal(0f, second.CooldownRemaining);

            // A level-up gives its modifier (the match's parameters and prefabs have it).
            _Type("AddLevelUpTicks 0 1");
            MatchMode.Parameters.GetModifier("Modifier_LevelUp", out int levelUp);
            Assert.Contains(PlayerEntity.allHeroPlayers, p => p.AvatarState.ModifierStack.GetModifierById(levelUp) != null);

            // The bots fight on the arena: none goes farther than 55 m from its middle (the spawns are 9 m from it; these
            // bots' fight, their bodies turning to where they aim, reaches 53 m), until a team wins by its score.
            float farthest = 0f;
            Assert.True(Host.RunUntil(() =>
            {
                foreach (PlayerEntity p in PlayerEntity.allHeroPlayers) farthest = Mathf.Max(farthest, p.AvatarState.transform.position.magnitude);
                return _State == MatchManager.State.END;
            }, 60 * 60 * 5));
            Assert.InRange(farthest, 9f, 55f);
            Assert.Contains(mode.WinningTeam, new[] { 1, 2 });
            Assert.True(mode.GetTeamScore(mode.WinningTeam) > mode.GetTeamScore(3 - mode.WinningTeam));

            // The awards and scores are computed on the game's threads, within the end's delay (its frames are run at
            // the pace of the clock).
            while (_State == MatchManager.State.END && !GameManagers.Score.DataReady)
            {
                Host.Frame();
                Thread.Sleep(TimeSpan.FromSeconds(Host.FrameDeltaTime));
            }
            Assert.True(GameManagers.Score.DataReady);
            Assert.True(GameManagers.Awards.AwardsDataReady);
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP && GameState<GameStateLobby>.IsActive, 60 * 20));

            _AssertStateChanges("SETUP to VOTE", "VOTE to LOAD", "LOAD to INIT", "INIT to COUNTDOWN", "COUNTDOWN to PLAY", "PLAY to END", "END to RESET", "RESET to SETUP");
        }

        [Fact]
        public void TheLobbyTimerStartsTheVoteOnlyWithVikingsOnTwoTeams()
        {
            VikingsVsVikingsMode mode = _Lobby();
            _Type("AddRandomHeroBot", "AddRandomHeroBot");
            Assert.Equal(1, mode.GetPresentTeamsCount());
            _Type("StartVoteTimer");
            Host.RunSeconds(mode.readyTime + 2f);
            Assert.Equal(MatchManager.State.SETUP, _State);

            _Type("AddRandomHeroBot", "StartVoteTimer");
            Host.RunSeconds(mode.readyTime + 2f);
            Assert.Equal(MatchManager.State.VOTE, _State);
        }
    }
}
