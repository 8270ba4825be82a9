using System;
using System.IO;
using System.Linq;
using TalviNix.Game;
using TalviNix.Network;
using TalviNix.Start;
using TwitchChat;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>
    /// Streamer mode set on its screen, and a viewer's chat command in a Boss vs Vikings match, with the chat stand-in
    /// in this process on a free port.
    /// </summary>
    public class StreamerTests : GameAtMenu, IDisposable
    {
        private readonly StringWriter _chatLog = new StringWriter();
        private readonly ChatServer _chat;

        public StreamerTests()
        {
            _chat = new ChatServer(0, Path.Combine(AppContext.BaseDirectory, "localhost.pem"), Path.Combine(AppContext.BaseDirectory, "localhost.key"), _chatLog);
            TwitchClient.Instance.serverPort = _chat.Port;
        }

        public void Dispose() => _chat.Dispose();

        private string _Chat()
        {
            lock (_chatLog) return _chatLog.ToString();
        }

        private static void _Input(params string[] lines)
        {
            foreach (string line in lines)
                if (!PlayerInput.Handle(line)) GameHost.TypeLine(line);
        }

        private static Projectile[] _Drops() => UnityEngine.Object.FindObjectsOfType<Projectile>().Where(p => p.IsPlaying).ToArray();

        [Fact]
        public void AViewersRainCommandDropsRainWhileTheHostsGadgetRunsAndIsRemovedAtTheEnd()
        {
            _Input("@Streamer", "@StreamerMode", "@Channel", "\"mychannel", "@User", "\"streamerbot", "@Key", "\"oauth:secret", "@Close");
            _Input("PlayMode BossVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && GameState<GameStateLobby>.Instance.IsReady, 600));
            _Input("AddRandomBossBot", "AddRandomHeroBot", "StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.True(Host.RunUntil(() => _Chat().Contains("streamerbot: JOIN #mychannel"), 60 * 10));
            Assert.Contains("PASS ********", _Chat());

            _Input("@LaunchGadget");
            Assert.Equal(1, TwitchClient.Instance.GetCommandCount());
            Assert.Empty(_Drops());
            _chat.Say("viewer", "!rain");
            Assert.True(Host.RunUntil(() => _Drops().Length > 0, 60 * 5));
            Projectile drop = _Drops()[0];
            Host.RunFrames(2);
            float height = drop.transform.position.y;
            Host.RunSeconds(0.25f);
            Assert.True(drop.transform.position.y < height);

            _Input("EndGame 0");
            Assert.Equal(MatchManager.State.END, _State);
            Assert.Equal(0, TwitchClient.Instance.GetCommandCount());
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP && GameState<GameStateLobby>.IsActive, 60 * 20));
        }
    }
}
