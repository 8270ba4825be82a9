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
    /// <summary>A local Vikings vs Vikings match typed into the console of the game started as the start program starts it.</summary>
    public class VikingsVsVikingsTests : GameAtMenu
    {
        private VikingsVsVikingsMode _Lobby()
        {
            _Type("PlayMode VikingsVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && GameState<GameStateLobby>.Instance.IsReady, 600));
            Assert.Equal(MatchManager.State.SETUP, _State);
            return (VikingsVsVikingsMode)GameManagers.Match.Mode;
        }

        [Fact]
        public void AMatchOfBotsIsPlayedFromTheLobbyToItsEndAndBackToTheLobby()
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

            // Nobody has scored: the match ends without a winner, and the awards and scores are computed (on the game's
            // threads, within the end's delay: its frames are run at the pace of the clock).
            _Type("EndGame");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.END, 60));
            while (_State == MatchManager.State.END && !GameManagers.Score.DataReady)
            {
                Host.Frame();
                Thread.Sleep(TimeSpan.FromSeconds(Host.FrameDeltaTime));
            }
            Assert.True(GameManagers.Score.DataReady);
            Assert.True(GameManagers.Awards.AwardsDataReady);
            Assert.Equal(MatchMode.MatchResult.NONE, mode.Result);
            Assert.Equal(0, mode.GetWinningTeam());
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
