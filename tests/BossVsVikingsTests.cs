using System.Collections.Generic;
using System.Linq;
using TalviNix.Game;
using TalviNix.LevelUp;
using TalviNix.Start;
using TalviNix.StatsAndAwards;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>A local Boss vs Vikings match clicked from the play menu and typed into the console of the game started as the start program starts it.</summary>
    public class BossVsVikingsTests : GameAtMenu
    {
        private void _AddBots()
        {
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && GameState<GameStateLobby>.Instance.IsReady, 600));
            Assert.Equal(MatchManager.State.SETUP, _State);
            _Type("AddRandomBossBot", "AddRandomHeroBot", "AddRandomHeroBot");
        }

        [Fact]
        public void AMatchOfBotsIsPlayedFromTheLobbyToItsEndSignedInToPlayFabAndBackToTheLobby()
        {
            _AddBots();
            _Type("StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));

            _Type("ShowMatchState", "ShowTimer");
            Assert.Contains("Match state:  PLAY", _log);
            Assert.Contains(_log, m => m.StartsWith("Timer ") && float.TryParse(m.Substring(6), out _));

            var mode = (BossVsVikingsMode)GameManagers.Match.Mode;
            BossAvatarState boss = BossPlayer.instance.avatarState;
            _Type("EnrageBoss", "BossUpgrade", "Lifepool 3", "AddLevelUpTicks 0 1", "SetMinionParamFloat Minion_Grunt speed 2");
            Host.RunSeconds(1f);
            Assert.Equal(boss.maxRagePoints, boss.RagePoints);
            Assert.True(boss.Upgraded);
            Assert.Equal(3, mode.LifePoolCount);
            var levelUp = (LevelUpCondition_Dynamic.DynamicLevelUpListener)GameManagers.LevelUp.GetLevelUpListener(PlayerEntity.allHeroPlayers[0].AvatarState, 0);
            Assert.Equal(1, levelUp.CurrentLevel);
            Assert.Equal(2f, MatchMode.Parameters.GetMinion("Minion_Grunt").speed);

            _Type("EndGame 0", "StatsDump");
            Assert.True(Host.RunUntil(() => GameManagers.Score.DataReady, 60 * 10));
            Assert.True(GameManagers.Awards.AwardsDataReady);
            Assert.Equal(MatchMode.MatchResult.HERO_WIN, mode.Result);
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP && GameState<GameStateLobby>.IsActive, 60 * 20));

            _AssertStateChanges("SETUP to VOTE", "VOTE to LOAD", "LOAD to INIT", "INIT to COUNTDOWN", "COUNTDOWN to PLAY", "PLAY to END", "END to RESET", "RESET to SETUP");
            // The match signed in to PlayFab with the stand-in Steam user's ticket; its end sent no tournament data.
            Assert.True(GameManagers.PlayFab.Authenticated);
            Assert.Contains(_log, m => m.StartsWith("[PlayFab] Display Name"));
            Assert.Equal(-1, GameManagers.PlayFab.ActiveTournament.leaderboardId);
            Assert.DoesNotContain(_log, m => m.Contains("Exception"));
        }

        [Fact]
        public void AMapPlayedBeforeTheVoteIsRefusedAndTheLobbyStaysInSetup()
        {
            _AddBots();
            _Type("PlayMap Arena0");
            Host.RunSeconds(3f);

            Assert.Contains("[Match] Invalid state change from SETUP to LOAD", _log);
            Assert.Equal(MatchManager.State.SETUP, _State);
        }

        [Fact]
        public void AHumanBossSetsOffTheArenasHazardWhichHurtsTheHeroes()
        {
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && Menu<LobbyMenu>.IsOpen(), 600));
            _Play("!JoinBoss", "@Bots", "@AddVikingBot", "@AddVikingBot", "@Apply", "@BossReady", "", "!UIPlayerUp");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));

            // Its rage full (the hazard activator's cost) and the hazard's cooldown (10 s) passed, the boss sets it off.
            _Type("EnrageBoss");
            Host.RunSeconds(11f);
            float life = PlayerEntity.allHeroPlayers.Sum(h => h.AvatarState.HitPoints);
            Assert.Equal(PlayerEntity.allHeroPlayers.Sum(h => h.AvatarState.MaxHitPoints), life);
            _Play("!BossHazardsActivation", "", "", "");
            Assert.True(PlayerEntity.allHeroPlayers.Sum(h => h.AvatarState.HitPoints) < life);
            // Its hits are counted as the heroes' hazard hits (what the match's record sends as hitsTakenHazard).
            StatsCollector stats = ((AwardsManager)GameManagers.Awards).Collector;
            Assert.True(PlayerEntity.allHeroPlayers.Sum(h => (stats[h.character.RoomPlayer].GetGameplayStat("HazardsDamageTaken") as DamageTakenStat)?.hitsTaken ?? 0) > 0);
            Assert.False(((BossAvatar)BossPlayer.instance.AvatarState.avatar).HazardActivator.CanBeUsed);
            _Type("EndGame 0");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP && GameState<GameStateLobby>.IsActive, 60 * 20));
            Assert.Empty(_exceptions);
        }
    }
}
