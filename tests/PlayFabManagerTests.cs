using System;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using TalviNix.Game;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>PlayFabManager's sign-in, player check and secret codes against the PlayFab stand-in, in the game as the start boots it.</summary>
    public class PlayFabManagerTests : GameAtMenu
    {
        [Fact]
        public void AMatchEndPrintsTheRefusedSteamSignInAndBuildsNoTournamentData()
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

            Assert.Contains(_log, m => m.StartsWith("/Client/LoginWithSteam: InvalidSteamTicket"));
            Assert.False(GameManagers.PlayFab.Authenticated);
            Assert.DoesNotContain(_log, m => m.StartsWith("[PlayFab] Display Name"));
            Assert.DoesNotContain("Exception", output.ToString());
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
            Assert.Null(GameManagers.PlayFab.ActiveTournament);
        }

        [Fact]
        public void ConfirmedRemoteLootIsGivenByTheLootHelperWhichPlaysItsCutsceneAtTheMenu()
        {
            _SignIn();
            _Type("GiveItemLoot Shards 100");
            Assert.True(GameManagers.PlayFab.PendingLoot);

            bool? confirmed = null;
            GameManagers.PlayFab.ConfirmLootReceived(ok => confirmed = ok);
            Assert.True(Host.RunUntil(() => confirmed != null, 60));

            Assert.True(confirmed);
            Assert.False(GameManagers.PlayFab.PendingLoot);
            Inventory.ItemInfo shards = GameManagers.Inventory.Database.GetItemInfo("Item_Shards");
            Assert.Equal(100, GameManagers.Inventory.GetUserItems().GetItem(shards).count);
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<LootCutscene>()?.IsPlaying() == true, 60));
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
