// Stand-in for Bolt's BoltNetwork: the running Bolt's role, connections, tokens and entities.
using System.Collections.Generic;
using Bolt;
using BoltInternal;
using UdpKit;
using UnityEngine;

public static class BoltNetwork
{
    public static bool IsRunning { get { return BoltCore.IsRunning; } }
    public static bool IsServer { get { return BoltCore.IsServer; } }
    public static bool IsClient { get { return BoltCore.IsClient; } }

    /// <summary>A client's connection to its host; no host answers a join here, so it stays null.</summary>
    public static BoltConnection Server { get { return null; } }

    /// <summary>The host's connections to its clients.</summary>
    public static IEnumerable<BoltConnection> Connections { get { return BoltCore.Connections; } }

    public static void Accept(UdpEndPoint endpoint, IProtocolToken acceptToken)
    {
        BoltCore.Accept(endpoint, acceptToken);
    }

    public static void Refuse(UdpEndPoint endpoint)
    {
        BoltCore.Refuse(endpoint);
    }

    public static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token, Vector3 position, Quaternion rotation)
    {
        return BoltCore.Instantiate(prefabId, token, position, rotation);
    }

    public static void Destroy(GameObject gameObject)
    {
        BoltCore.Destroy(gameObject);
    }

    public static void RegisterTokenClass<T>() where T : IProtocolToken, new()
    {
        Tokens.Register<T>();
    }

    /// <summary>Publishes (or updates) the host's session under this name.</summary>
    public static void SetServerInfo(string serverName, IProtocolToken token)
    {
        BoltCore.PublishSession(serverName, token);
    }

    public static void ShutdownImmediate()
    {
        BoltCore.Shutdown(true);
    }
}
