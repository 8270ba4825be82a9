using System;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>PlayFabManager's sign-in, player check and secret codes against the PlayFab stand-in.</summary>
    public class PlayFabManagerTests
    {
        private readonly PlayFabManager _playFab;

        public PlayFabManagerTests()
        {
            Host.Boot();
            Host.LogToConsole = false;

            var platform = new GameObject("Platform");
            platform.AddComponent<PlatformUsers>();
            platform.AddComponent<PlatformManager>();

            _playFab = new GameObject("PlayFab").AddComponent<PlayFabManager>();
            Host.Frame();
        }

        [Fact]
        public void ThePlayerCheckAtLoginFindsNoLootNoTournamentAndTheServerClock()
        {
            bool checkedIn = false;
            _playFab.OnPlayerCheck += () => checkedIn = true;

            _playFab.Authenticate();

            Assert.True(Host.RunUntil(() => checkedIn, 60));
            Assert.True(_playFab.Authenticated);
            Assert.False(string.IsNullOrEmpty(_playFab.GetLocalPlayFabID()));
            Assert.False(_playFab.PendingLoot);
            Assert.Null(_playFab.ActiveTournament);
            Assert.InRange(_playFab.ServerTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public void AnUnknownSecretCodeIsRefusedAsExpiredOrInvalid()
        {
            _playFab.Authenticate();
            Assert.True(Host.RunUntil(() => _playFab.Authenticated, 60));

            PlayFabManager.SecretCodeReturnCodes? answer = null;
            _playFab.SubmitSecretCode("RAVENS", r => answer = r);

            Assert.Null(answer);
            Assert.True(Host.RunUntil(() => answer != null, 60));
            Assert.Equal(PlayFabManager.SecretCodeReturnCodes.ExpiredOrInvalid, answer);
        }

        [Fact]
        public void ASecretCodeBeforeSignInGetsNoResponse()
        {
            PlayFabManager.SecretCodeReturnCodes? answer = null;
            _playFab.SubmitSecretCode("RAVENS", r => answer = r);

            Assert.Equal(PlayFabManager.SecretCodeReturnCodes.NoResponse, answer);
        }
    }
}
