// Host-facing part of the Bolt stand-in (not Bolt API): a remote peer inside this process that connects to the running host.
using System.Collections.Generic;
using BoltInternal;

namespace Bolt
{
    /// <summary>
    /// Connects like a client: the host's listeners get ConnectRequest with the connect token (as
    /// read from its bytes) and answer it. Events it raises reach the host as from its connection;
    /// events the host sends to it are kept in Received, what it tells of its entities in EntityUpdates.
    /// </summary>
    public class LoopbackClient
    {
        internal LoopbackClient(BoltConnection connection, IProtocolToken acceptToken)
        {
            Connection = connection;
            AcceptToken = acceptToken;
            Received = new List<Event>();
            EntityUpdates = new List<EntityUpdate>();
        }

        /// <summary>The host's side of the connection.</summary>
        public BoltConnection Connection { get; private set; }

        /// <summary>The host's accept token, as this client reads it.</summary>
        public IProtocolToken AcceptToken { get; private set; }

        /// <summary>Events the host sent to this client, with their tokens as read from bytes.</summary>
        public List<Event> Received { get; private set; }

        /// <summary>What the host sent this client about its entities, in order.</summary>
        public List<EntityUpdate> EntityUpdates { get; private set; }

        /// <summary>False once either side closed the connection, or the network took it.</summary>
        public bool IsConnected
        {
            get { return BoltCore.IsConnected(Connection); }
        }

        /// <summary>Null when no host runs or the host refused.</summary>
        public static LoopbackClient Connect(IProtocolToken connectToken)
        {
            return BoltCore.ConnectLoopback(connectToken);
        }

        /// <summary>Sends a global event created with its targets, as this client.</summary>
        public void Raise(Event evnt)
        {
            BoltCore.RaiseFrom(this, evnt);
        }

        /// <summary>
        /// Sends an entity event as this client for the entity of that number (created for no entity object: this
        /// client holds none of the host's, and Bolt carries an entity event by the entity's number).
        /// </summary>
        public void Raise(int entity, Event evnt)
        {
            BoltCore.RaiseFrom(this, entity, evnt);
        }

        /// <summary>
        /// Sends one tick's command for an entity this client controls; the host executes it on the entity's
        /// behaviours at its next poll.
        /// </summary>
        public void QueueInput(int entity, Command command)
        {
            BoltCore.CommandFrom(this, entity, command);
        }

        public void Disconnect()
        {
            BoltCore.Disconnect(Connection, null);
        }
    }
}
