using System;
using System.Linq;
using TalviNix.Game;
using TalviNix.Start;
using TalviNix.StatsAndAwards;
using TalviNix.UI;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>
    /// PlayFabManager's sign-in by the news, player check, remote loot and the title's tournament against the PlayFab
    /// stand-in, in the game as the start boots it.
    /// </summary>
    public class PlayFabManagerTests : GameAtMenu
    {
        [Fact]
        public void NewsFailWithoutTheNetworkThenSignInAndShowTheTitlesNews()
        {
            // No call reaches the backend without a network: the sign-in fails, and the game shows its network failure.
            _Play("Network off", "@News");
            WelcomeMenu welcome = Menu<WelcomeMenu>.Instance;
            Assert.True(welcome.loadingPanel.activeSelf);
            Assert.False(welcome.buttonsPanel.activeSelf);
            Assert.Equal("tournamentmenu_loading", welcome.loadingPanel.GetComponentInChildren<TMPro.TMP_Text>().text);
            Assert.True(Host.RunUntil(() => welcome.networkFailPanel.activeSelf, 60 * 10));
            _Play("");
            Assert.Equal("network_message_networkdown", welcome.networkFailPanel.GetComponentInChildren<TMPro.TMP_Text>().text);
            Assert.True(Host.RunUntil(() => !Menu<WelcomeMenu>.IsOpen(), 60 * 5));

            // With the network back, the stand-in Steam user's ticket signs in: the welcome screen's buttons.
            _Play("Network on", "@News");
            welcome = Menu<WelcomeMenu>.Instance;
            Assert.True(Host.RunUntil(() => welcome.buttonsPanel.activeSelf, 60 * 10));
            Assert.False(welcome.loadingPanel.activeSelf || welcome.networkFailPanel.activeSelf);

            _Play("", "@Announcements");
            Assert.True(Menu<NewsMenu>.Instance.IsActive);
            Assert.Equal("Valhalla opens its gates", Menu<NewsMenu>.Instance.bigTextTitle.text);
        }

        [Fact]
        public void LootGivenWhileTheNewsShowIsOpenedAtTheWelcomeScreenInTheMenusChestAndArrives()
        {
            _Play("@News", "", "@Announcements", "GiveItemLoot Shards 100", "@Back", "@Loot", "", "");
            LootCutscene chest = UnityEngine.Object.FindObjectOfType<LootCutscene>();
            Assert.True(chest.IsPlaying());

            _Play("@OpenChest", "", "", "@OpenChest", "", "", "");
            Inventory.ItemInfo shards = GameManagers.Inventory.Database.GetItemInfo("Item_Shards");
            Assert.Equal(100, GameManagers.Inventory.GetUserItems().GetItem(shards).count);
            Assert.False(chest.IsPlaying());
            Assert.Empty(_exceptions);
            // The confirmation reached the welcome screen, which the news covered: it shows its buttons, no network failure.
            Assert.True(Menu<WelcomeMenu>.IsOpen() && Menu<WelcomeMenu>.Instance.buttonsPanel.activeSelf);
        }

        [Fact]
        public void ThePlayerCheckOfAPlayerSignedInByTheNewsFindsNoLootAndTheServerClock()
        {
            _Play("@News", "", "PlayerCheck");
            Assert.True(Host.RunUntil(() => GameManagers.PlayFab.ServerTime > DateTime.UtcNow.AddMinutes(-1), 60));
            Assert.True(GameManagers.PlayFab.ServerTime < DateTime.UtcNow.AddMinutes(1));
            Assert.False(GameManagers.PlayFab.PendingLoot);
        }

        /// <summary>
        /// The title's tournament scores a won Boss vs Vikings match by its length (data/services.json): the player's row
        /// on the tournament menu's leaderboard adds its seconds (the backend sums a player's scores).
        /// </summary>
        [Fact]
        public void AWonMatchsScoreReachesTheTournamentMenusLeaderboardRow()
        {
            _Play("@News", "", "@Tournament", "");
            Assert.Equal("The Long Watch", Menu<TournamentMenu>.Instance.tournamentTitle.text);
            int before = _RowSeconds();

            _Play("@Back", "@Back", "@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(_LobbyReady, 600));
            _Play("!JoinHero", "AddRandomBossBot", "!UIPlayerSubmit", "StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            _Play("", "EndGame 0");
            Assert.True(Host.RunUntil(() => _BackInLobby() && Menu<LobbyMenu>.IsOpen() && Menu<LobbyMenu>.Instance.IsActive, 60 * 60));
            var human = ((AwardsManager)GameManagers.Awards).StatsCollection.playerStats.Find(p => p.Player.IsHuman());
            int seconds = (int)((SpecialCounterStats)human.GetGameplayStat("MatchDuration")).amount;
            Assert.True(seconds > 0);

            _Play("@Pause", "@MainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 600));
            _Play("@News", "", "@Tournament", "");
            Assert.Equal(before + seconds, _RowSeconds());
            Assert.Equal("1", _Row().rankText.text);
        }

        private static Leaderboard_Entry _Row()
            => Menu<TournamentMenu>.Instance.GetComponentsInChildren<Leaderboard_Entry>().Single(e => e.nameText.text == GameManagers.Platform.Users.Moniker());

        /// <summary>The player's score on its row (the tournament's time, m:ss; "-" while it has none).</summary>
        private static int _RowSeconds()
        {
            string score = _Row().scoreText.text;
            return score == "-" ? 0 : int.Parse(score.Split(':')[0]) * 60 + int.Parse(score.Split(':')[1]);
        }
    }
}
