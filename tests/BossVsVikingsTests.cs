using System.Collections.Generic;
using System.Linq;
using TalviNix.Game;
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

        /// <summary>The kills and deaths each player's scores give.</summary>
        private static Dictionary<string, float> _Scores(IGameRoomPlayer player)
        {
            var scores = new Dictionary<string, float>();
            for (int i = 0; i < GameManagers.Score.GetPlayerScoreDataCount(player); i++)
            {
                StatsAndAwards.PlayerScoreData score = GameManagers.Score.GetPlayerScoreData(player, i);
                scores[score.localizedName] = score.valueNumber;
            }
            return scores;
        }

        [Fact]
        public void AMatchOfBotsIsFoughtFromTheLobbyToItsEndWithKillsScoresAndAwardsSignedInToPlayFabAndBackToTheLobby()
        {
            _AddBots();
            _Type("StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            _Type("ShowMatchState", "BossUpgrade");
            Assert.Contains("Match state:  PLAY", _log);
            BossAvatarState boss = BossPlayer.instance.avatarState;
            Assert.True(boss.Upgraded);

            List<AvatarState> heroes = PlayerEntity.allHeroPlayers.Select(p => p.AvatarState).ToList();
            Vector3 bossStart = boss.transform.position;
            Vector3 heroStart = heroes[0].transform.position;
            var killers = new List<IGameRoomPlayer>();
            GameManagers.Events.RegisterCallback("PlayerDeath", data => killers.Add(((Events.DeathEventData)data).killer));
            Host.RunSeconds(5f);
            Assert.NotEqual(bossStart, boss.transform.position);
            Assert.NotEqual(heroStart, heroes[0].transform.position);
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.END, 60 * 60 * 5));

            var mode = (BossVsVikingsMode)GameManagers.Match.Mode;
            Assert.Contains(mode.Result, new[] { MatchMode.MatchResult.HERO_WIN, MatchMode.MatchResult.BOSS_WIN });
            Assert.NotEmpty(killers);
            Assert.DoesNotContain(null, killers);
            // The winners made the last kill: the boss's death, or the hero's whose life pool was spent.
            Assert.Equal(mode.Result == MatchMode.MatchResult.HERO_WIN ? PlayerFaction.HERO : PlayerFaction.BOSS, killers.Last().Faction);
            Assert.True(Host.RunUntil(() => GameManagers.Score.DataReady && GameManagers.Awards.AwardsDataReady, 60 * 10));
            IGameRoomPlayer bossPlayer = boss.player.character.RoomPlayer;
            Assert.Equal(new[] { "score_kills" }, _Scores(bossPlayer).Keys);
            Assert.Equal(killers.Count(k => k == bossPlayer), _Scores(bossPlayer)["score_kills"]);
            // A hero's kills are those it made: the boss's killer alone is credited with the boss (the match-level events).
            foreach (AvatarState hero in heroes)
            {
                IGameRoomPlayer heroPlayer = hero.player.character.RoomPlayer;
                Assert.Equal(new[] { "score_kills", "score_deaths" }, _Scores(heroPlayer).Keys);
                Assert.Equal(killers.Count(k => k == heroPlayer), _Scores(heroPlayer)["score_kills"]);
            }
            Assert.DoesNotContain(_log, m => m.StartsWith("anim param die"));
            Assert.True(Host.RunUntil(_BackInLobby, 60 * 20));

            _AssertStateChanges("SETUP to VOTE", "VOTE to LOAD", "LOAD to INIT", "INIT to COUNTDOWN", "COUNTDOWN to PLAY", "PLAY to END", "END to RESET", "RESET to SETUP");
            // The match signed in to PlayFab with the stand-in Steam user's ticket.
            Assert.True(GameManagers.PlayFab.Authenticated);
            Assert.Contains(_log, m => m.StartsWith("[PlayFab] Display Name"));
            Assert.DoesNotContain(_log, m => m.Contains("Exception"));
        }

        [Fact]
        public void TheNextMatchsTopScorerIsOfThatMatch()
        {
            // A human boss against a viking bot, which is credited with the boss and so tops the scores.
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && Menu<LobbyMenu>.IsOpen(), 600));
            _Play("!JoinBoss", "@Bots", "@AddVikingBot", "@Apply");
            IGameRoomPlayer viking = GameManagers.Room.FindPlayer(p => p.IsBot());
            Assert.Equal(viking, _TopScorer());
            // Another viking bot in its place tops the next match.
            _Play("@Bots", "@RemoveVikingBots", "@AddVikingBot", "@Apply");
            IGameRoomPlayer next = GameManagers.Room.FindPlayer(p => p.IsBot());
            Assert.NotEqual(viking, next);
            Assert.Equal(next, _TopScorer());
        }

        /// <summary>A match from the lobby, readied by the boss's panel and ended at once: the player the scores put on top.</summary>
        private IGameRoomPlayer _TopScorer()
        {
            _Play("@BossReady", "", "!UIPlayerUp");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            _Play("EndGame 0");
            Assert.True(Host.RunUntil(() => Menu<AwardsMenu>.IsOpen() && GameManagers.Score.DataReady, 60 * 60));
            IGameRoomPlayer top = GameManagers.Score.GetTopScorePlayer();
            _Play("@Skip");
            Assert.True(Host.RunUntil(() => Menu<LobbyMenu>.Instance.IsActive, 60 * 3));
            return top;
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
        public void TheVotesLowerRowPlaysTheArenaOfItsSlot()
        {
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && Menu<LobbyMenu>.IsOpen(), 600));
            _Play("!JoinHero", "@Bots", "@AddBossBot", "@Apply", "!UIPlayerSubmit", "", "@VoteRightDown");
            // The map list's four arenas fill the vote's four slots; the right one of the lower row is the fourth.
            int[] options = ((BossVsVikingsMode)GameManagers.Match.Mode).MapOptions;
            Assert.Equal(4, options.Length);
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.Equal(options[3], GameManagers.Match.GetMapSelectionIndex());

            // The life pool spent, the hero the boss's bot kills may not ask for a respawn (what shows the HUD's respawn button).
            _Type("Lifepool 0");
            AvatarState hero = _HumanHero.AvatarState;
            Assert.True(Host.RunUntil(() => hero.CurrentState == AvatarState.State.Dead, 60 * 60 * 5));
            Assert.False(GameManagers.Match.Mode.CanRequestRespawn(hero));
            Assert.Empty(_exceptions);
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

            // Its strike held for a second is asked of the boss once (the press), not again each frame.
            int strikes = 0;
            BossController.instance.OnControllerEvent += (e, data) => strikes += e == (int)BossAvatar.AvatarEvent.SecondaryAttack ? 1 : 0;
            _Play("!BossSecondaryAttack=1");
            Assert.Equal(1, strikes);
            // Quit during its strike: the boss's controller stops the strike's effect through the match's effects manager.
            _Play("Quit");
            Assert.True(Host.QuitRequested);
            Assert.Empty(_exceptions);
        }
    }
}
