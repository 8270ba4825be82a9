using TalviNix.Serialization;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The platform layer without a store client.</summary>
    public class PlatformTests
    {
        public PlatformTests()
        {
            Host.Boot();
            Host.LogToConsole = false;
        }

        [Fact]
        public void InitializeMakesThePlatformManagerTheGamesPlatform()
        {
            var go = new GameObject("Platform");
            var platform = go.AddComponent<PlatformManager>();
            var storage = go.AddComponent<PlatformStorage>();
            go.AddComponent<PlatformAPI>();
            go.AddComponent<PlatformNetwork>();
            go.AddComponent<PlatformUsers>();
            go.AddComponent<PlatformAchievements>();
            GameManagers.Platform = null;

            platform.Initialize();

            Assert.Same(platform, GameManagers.Platform);
            Assert.Same(storage, GameManagers.Platform.Storage);
        }

        [Fact]
        public void SteamManagerQuitsWhenTheLicenceCheckRefuses()
        {
            new GameObject("Platform").AddComponent<SteamManager>();

            Assert.True(Host.QuitRequested);
            Assert.False(SteamManager.Initialized);
        }

        [Fact]
        public void SettingsSurviveABSONRoundTrip()
        {
            var saved = new GameSettings();
            saved.musicVolume.Value = 0.25f;
            saved.resolution.Value = new Resolution { width = 1280, height = 720, refreshRate = 144 };
            saved.invertVertical.Value = true;
            saved.hostPrivacyKey.Value = 4321;
            saved.regionCode.Value = "eu";

            var loaded = new GameSettings();
            loaded.Deserialize(SimpleBSON.Load(SimpleBSON.Dump(saved.Serialize())));

            Assert.Equal(0.25f, loaded.musicVolume.Value);
            Assert.Equal(saved.resolution.Value, loaded.resolution.Value);
            Assert.True(loaded.invertVertical.Value);
            Assert.Equal(4321, loaded.hostPrivacyKey.Value);
            Assert.Equal("eu", loaded.regionCode.Value);
        }
    }
}
