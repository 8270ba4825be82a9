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

        [Fact]
        public void ThePlayerCheckOfAPlayerSignedInByItsOwnCallFindsNoLootNoTournamentAndTheServerClock()
        {
            string playFabId = null;
            PlayFabClientAPI.LoginWithSteam(new LoginWithSteamRequest { CreateAccount = true, SteamTicket = "140000006A7B" }, r => playFabId = r.PlayFabId, null);
            Assert.True(Host.RunUntil(() => playFabId != null, 60));

            _Type("PlayerCheck");
            Assert.True(Host.RunUntil(() => GameManagers.PlayFab.ServerTime > DateTime.UtcNow.AddMinutes(-1), 60));
            Assert.True(GameManagers.PlayFab.ServerTime < DateTime.UtcNow.AddMinutes(1));
            Assert.False(GameManagers.PlayFab.PendingLoot);
            Assert.Null(GameManagers.PlayFab.ActiveTournament);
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
