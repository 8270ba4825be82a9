// Host-facing part of the Bolt stand-in (not Bolt API): a session that a host in another process published to the Photon lobby.
using BoltInternal;

namespace Bolt
{
    public static class HostSessions
    {
        /// <summary>
        /// Lists a session of another process's host with its token; a running client hears the new list at the
        /// next poll. No such host answers here, so a join to it fails.
        /// </summary>
        public static void List(string sessionId, IProtocolToken token)
        {
            BoltCore.ListSession(sessionId, token);
        }
    }
}
