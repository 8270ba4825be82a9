// Stand-in for Bolt.Matchmaking's BoltMatchmaking: publishing the host's session and joining one.
using UdpKit;

namespace Bolt.Matchmaking
{
    public static class BoltMatchmaking
    {
        /// <summary>Publishes (or updates) the host's session with its token.</summary>
        public static void CreateSession(string sessionID, IProtocolToken token)
        {
            BoltInternal.BoltCore.PublishSession(sessionID, token);
        }

        public static void JoinSession(UdpSession session, IProtocolToken token)
        {
            BoltInternal.BoltCore.JoinSession(session, token);
        }
    }
}
