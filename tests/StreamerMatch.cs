using System;
using System.IO;
using TalviNix.Game;
using TalviNix.Network;
using TwitchChat;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>
    /// The game at its menu with the chat stand-in in this process on a free port (the managers scene's TwitchClient
    /// pointed at it), and a Boss vs Vikings match of bots in streamer mode set through its screen.
    /// </summary>
    public abstract class StreamerMatch : GameAtMenu, IDisposable
    {
        private readonly StringWriter _chatLog = new StringWriter();
        protected readonly ChatServer _chat;

        /// <summary>The chat stand-in with the test certificate the game ships, or with the one of those PEM files.</summary>
        protected StreamerMatch(string certFile = null, string keyFile = null)
        {
            _chat = new ChatServer(0, certFile ?? Path.Combine(AppContext.BaseDirectory, "localhost.pem"),
                keyFile ?? Path.Combine(AppContext.BaseDirectory, "localhost.key"), _chatLog);
            TwitchClient.Instance.serverPort = _chat.Port;
        }

        public virtual void Dispose() => _chat.Dispose();

        protected string _Chat()
        {
            lock (_chatLog) return _chatLog.ToString();
        }

        /// <summary>Streamer mode and the chat settings set on their screen, then the match played up to PLAY.</summary>
        protected void _PlayInStreamerMode()
        {
            _Play("@Streamer", "@StreamerMode", "@Channel", "\"mychannel", "@User", "\"streamerbot", "@Key", "\"oauth:secret", "@Close");
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(_LobbyReady, 600));
            _Play("AddRandomBossBot", "AddRandomHeroBot", "AddRandomHeroBot", "StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
        }

        /// <summary>The match in streamer mode, where the client has joined the channel and the host launches the rain gadget.</summary>
        protected void _PlayWithTheGadget()
        {
            _PlayInStreamerMode();
            Assert.True(Host.RunUntil(() => _Chat().Contains("streamerbot: JOIN #mychannel"), 60 * 10));
            _Play("@LaunchGadget");
        }

        /// <summary>A viewer's !rain each second while the gadget runs and the bots fight, until the match ends by the game's rules.</summary>
        protected void _RainUntilTheEnd()
        {
            for (int i = 0; i < 30 && _State == MatchManager.State.PLAY; i++)
            {
                _chat.Say("viewer", "!rain");
                Host.RunSeconds(1f);
            }
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.END, 60 * 60 * 5));
        }

        protected void _BackToTheLobby()
            => Assert.True(Host.RunUntil(_BackInLobby, 60 * 20));
    }
}
