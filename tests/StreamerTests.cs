using System.Collections.Generic;
using System.Linq;
using TalviNix.Network;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>Streamer mode set on its screen, and a viewer's chat command in a Boss vs Vikings match.</summary>
    public class StreamerTests : StreamerMatch
    {
        /// <summary>The rain's drops in flight (not the bots' arrows).</summary>
        private static Projectile[] _Drops() => UnityEngine.Object.FindObjectsOfType<Projectile>().Where(p => p.IsPlaying && p.name.StartsWith("RainDrop")).ToArray();

        /// <summary>
        /// Sums over every avatar, bots included, so a hit on any of them lowers the total.
        /// </summary>
        private static float _HitPoints() => UnityEngine.Object.FindObjectsOfType<AvatarState>().Sum(a => a.HitPoints);

        [Fact]
        public void AViewersRainCommandDropsRainThatDamagesWhileTheHostsGadgetRunsAndIsRemovedAtTheEnd()
        {
            _PlayWithTheGadget();
            // The chat log holds the client's login: the PASS line masked, and the NICK the
            // streamer screen set.
            Assert.Contains("?: PASS ********", _Chat());
            Assert.Contains("?: NICK streamerbot", _Chat());
            Assert.Equal(1, TwitchClient.Instance.GetCommandCount());
            Assert.Empty(_Drops());
            float hitPoints = _HitPoints();

            _chat.Say("viewer", "!rain");
            Assert.True(Host.RunUntil(() => _Drops().Length > 0, 60 * 5));
            Projectile drop = _Drops()[0];
            // The height is sampled two frames after the drop appears and again a quarter second
            // later; the drop must have fallen in between.
            Host.RunFrames(2);
            float height = drop.transform.position.y;
            Host.RunSeconds(0.25f);
            Assert.True(drop.transform.position.y < height);
            // Up to 20 more commands, one a second, until any avatar has lost hit points.
            for (int i = 0; i < 20 && _HitPoints() == hitPoints; i++)
            {
                _chat.Say("viewer", "!rain");
                Host.RunSeconds(1f);
            }
            Assert.True(_HitPoints() < hitPoints);

            _Play("EndGame 0");
            Assert.Equal(MatchManager.State.END, _State);
            // One command was registered while the gadget ran, and none is after the match ends.
            Assert.Equal(0, TwitchClient.Instance.GetCommandCount());
            _BackToTheLobby();
        }

        [Fact]
        public void TwoViewersCommandsArrivingTogetherBothFireWithNothingSaidAfter()
        {
            _PlayWithTheGadget();
            // Both lines are sent before a frame runs, so they arrive together.
            _chat.Say("viewer", "!rain");
            _chat.Say("viewer", "!rain");

            var heights = new Dictionary<Projectile, float>();
            int launched = 0;
            for (int frame = 0; frame < 60 * 5; frame++)
            {
                Host.RunFrames(1);
                var now = _Drops().ToDictionary(d => d, d => d.transform.position.y);
                // A drop newly in flight, or one taken again from the pool (back up at the start altitude).
                launched += now.Count(d => !heights.TryGetValue(d.Key, out float y) || d.Value > y);
                heights = now;
            }
            // Each command is a wave of drops.
            Assert.Equal(2 * UnityEngine.Object.FindObjectOfType<StreamerGadget_Rain>().projectileCount, launched);
        }
    }
}
