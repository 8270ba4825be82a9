using System;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using TalviNix.Game;
using TalviNix.Start;
using TalviNix.UI;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>PlayFabManager's sign-in, player check, news, secret codes and remote loot against the PlayFab stand-in, in the game as the start boots it.</summary>
    public class PlayFabManagerTests : GameAtMenu
    {
        /// <summary>Each line as the start plays it (a click, a press, or the console), one second apart.</summary>
        private static void _Play(params string[] lines)
        {
            foreach (string line in lines)
            {
                if (!PlayerInput.Handle(line)) GameHost.TypeLine(line);
                Host.RunSeconds(1f);
            }
        }

        [Fact]
        public void AMatchSignsInWithTheStandInSteamUsersTicketAndItsEndSendsNoTournamentData()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                _Type("PlayMode BossVsVikings");
                Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && GameState<GameStateLobby>.Instance.IsReady, 600));
                _Type("AddRandomBossBot", "AddRandomHeroBot", "StopVoteTimer True");
                Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
                _Type("EndGame 0");
                Assert.True(Host.RunUntil(() => GameManagers.Score.DataReady, 60 * 10));
                Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP && GameState<GameStateLobby>.IsActive, 60 * 20));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.True(GameManagers.PlayFab.Authenticated);
            Assert.Contains(_log, m => m.StartsWith("[PlayFab] Display Name"));
            Assert.Equal(-1, GameManagers.PlayFab.ActiveTournament.leaderboardId);
            Assert.DoesNotContain("Exception", output.ToString());
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void NewsSignInAndShowTheTitlesNewsAndATypedSecretCodeIsRefusedByTheCloudScript()
        {
            Assert.True(PlayerInput.Click("News"));
            WelcomeMenu welcome = Menu<WelcomeMenu>.Instance;
            Assert.True(welcome.loadingPanel.activeSelf);
            Assert.False(welcome.buttonsPanel.activeSelf);
            Assert.Equal("tournamentmenu_loading", welcome.loadingPanel.GetComponentInChildren<TMPro.TMP_Text>().text);
            // The stand-in Steam user's ticket signs in: the welcome screen's buttons, not the network failure.
            Assert.True(Host.RunUntil(() => welcome.buttonsPanel.activeSelf, 60 * 10));
            Assert.False(welcome.loadingPanel.activeSelf || welcome.networkFailPanel.activeSelf);

            _Play("", "@Announcements");
            Assert.True(Menu<NewsMenu>.Instance.IsActive);
            Assert.Equal("Valhalla opens its gates", Menu<NewsMenu>.Instance.bigTextTitle.text);

            _Play("@Back", "@Back", "@Secret", "@EnterCode", "\"ravens", "@Submit");
            Assert.Equal("menu_secret_expired", Menu<SecretCodeMenu>.Instance.messageText.text);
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
        }

        /// <summary>A sign-in with a ticket, as a running Steam client would give one.</summary>
        private static void _SignIn()
        {
            string playFabId = null;
            PlayFabClientAPI.LoginWithSteam(new LoginWithSteamRequest { CreateAccount = true, SteamTicket = "140000006A7B" }, r => playFabId = r.PlayFabId, null);
            Assert.True(Host.RunUntil(() => playFabId != null, 60));
        }

        [Fact]
        public void ThePlayerCheckOfAPlayerSignedInByItsOwnCallFindsNoLootNoTournamentAndTheServerClock()
        {
            _SignIn();
            _Type("PlayerCheck");
            Assert.True(Host.RunUntil(() => GameManagers.PlayFab.ServerTime > DateTime.UtcNow.AddMinutes(-1), 60));
            Assert.True(GameManagers.PlayFab.ServerTime < DateTime.UtcNow.AddMinutes(1));
            Assert.False(GameManagers.PlayFab.PendingLoot);
            Assert.Equal(-1, GameManagers.PlayFab.ActiveTournament.leaderboardId);
        }

        [Fact]
        public void ASecretCodeBeforeSignInGetsNoResponse()
        {
            PlayFabManager.SecretCodeReturnCodes? answer = null;
            GameManagers.PlayFab.SubmitSecretCode("RAVENS", r => answer = r);

            Assert.Equal(PlayFabManager.SecretCodeReturnCodes.NoResponse, answer);
        }
    }
}
