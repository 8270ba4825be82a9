// Stand-in for UdpKit's UdpSession: a hosted game as the session list shows it.
using System;

namespace UdpKit
{
    public enum UdpSessionSource
    {
        Photon
    }

    public abstract class UdpSession
    {
        internal Guid Id { get; set; }
        public string HostName { get; internal set; }
        public UdpSessionSource Source { get; internal set; }
    }
}
