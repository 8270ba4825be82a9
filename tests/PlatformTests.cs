using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The Steam platform's licence check, where the Steam client is not running.</summary>
    public class PlatformTests
    {
        public PlatformTests()
        {
            Host.Boot();
            Host.LogToConsole = false;
        }

        [Fact]
        public void SteamManagerQuitsWhenTheLicenceCheckRefuses()
        {
            new GameObject("Platform").AddComponent<SteamManager>();

            Assert.True(Host.QuitRequested);
            Assert.False(SteamManager.Initialized);
        }
    }
}
