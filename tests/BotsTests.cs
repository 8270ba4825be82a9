using System.Collections.Generic;
using System.Linq;
using TalviNix.Game;
using TalviNix.StatsAndAwards;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>A Boss vs Vikings match of bots only, clicked from the play menu and typed into the console of the game started as the start program starts it, played by the bots' AI to its end.</summary>
    public class BotsTests : GameAtMenu
    {
        private void _Match(string mode, params string[] bots)
        {
            _Play("@Play", "@" + mode);
            Assert.True(Host.RunUntil(_LobbyReady, 600));
            _Type(bots);
            _Type("StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
        }

        /// <summary>The kills and deaths each player's scores give.</summary>
        private static Dictionary<string, float> _Scores(IGameRoomPlayer player)
        {
            var scores = new Dictionary<string, float>();
            for (int i = 0; i < GameManagers.Score.GetPlayerScoreDataCount(player); i++)
            {
                PlayerScoreData score = GameManagers.Score.GetPlayerScoreData(player, i);
                scores[score.localizedName] = score.valueNumber;
            }
            return scores;
        }

        [Fact]
        public void ABossVsVikingsMatchOfBotsIsFoughtToItsEndWithKillsAwardsAndScoresForBothFactions()
        {
            _Match("BossVsVikings", "AddRandomBossBot", "AddRandomHeroBot", "AddRandomHeroBot");
            AvatarState boss = BossPlayer.instance.avatarState;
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
            foreach (AvatarState hero in heroes)
                Assert.Equal(new[] { "score_kills", "score_deaths" }, _Scores(hero.player.character.RoomPlayer).Keys);
            Assert.DoesNotContain(_log, m => m.StartsWith("anim param die"));
            Assert.True(Host.RunUntil(_BackInLobby, 60 * 20));
        }
    }
}
