// Stand-in for Bolt's GlobalEventListenerBase: the scene object that receives Bolt's callbacks and global events.
using System;
using UdpKit;
using UnityEngine;

namespace Bolt
{
    /// <summary>
    /// Every active and enabled listener in the scene receives every callback. The OnEvent
    /// overloads come from the GlobalEventListener compiled from the game's assets.
    /// </summary>
    public abstract class GlobalEventListenerBase : MonoBehaviour
    {
        public virtual void BoltStartBegin()
        {
        }

        public virtual void BoltStartDone()
        {
        }

        public virtual void BoltShutdownBegin(AddCallback registerDoneCallback)
        {
        }

        public virtual void SessionListUpdated(Map<Guid, UdpSession> sessionList)
        {
        }

        /// <summary>Server: a peer asks to connect; answer with BoltNetwork.Accept or Refuse.</summary>
        public virtual void ConnectRequest(UdpEndPoint endpoint, IProtocolToken token)
        {
        }

        /// <summary>Client: the join found no host to answer it.</summary>
        public virtual void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token)
        {
        }

        public virtual void Connected(BoltConnection connection)
        {
        }

        public virtual void Disconnected(BoltConnection connection)
        {
        }

        public virtual void EntityAttached(BoltEntity entity)
        {
        }
    }
}
