// Stand-in for Bolt's BoltConnection: the link between the host and one remote peer.
using Bolt;
using BoltInternal;
using UdpKit;

public class BoltConnection
{
    internal readonly UdpEndPoint endpoint;
    internal LoopbackClient loopback;

    internal BoltConnection(UdpEndPoint endpoint)
    {
        this.endpoint = endpoint;
    }

    /// <summary>The token the host accepted this connection with.</summary>
    public IProtocolToken AcceptToken { get; internal set; }

    /// <summary>The token the peer asked to connect with.</summary>
    public IProtocolToken ConnectToken { get; internal set; }

    /// <summary>The token the connection was closed with, if any.</summary>
    public IProtocolToken DisconnectToken { get; internal set; }

    public UdpConnectionDisconnectReason DisconnectReason { get; internal set; }

    public void Disconnect(IProtocolToken token)
    {
        BoltCore.Disconnect(this, token);
    }

    public override string ToString()
    {
        return "[Connection " + endpoint + "]";
    }
}
