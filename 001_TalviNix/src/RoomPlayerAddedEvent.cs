/*
 * One Create overload sends to GlobalTargets and the other to a single BoltConnection, so one
 * client can be told rather than all. Either way, the caller fills the three tokens and
 * LateJoiner, which defaults to false, and Dispatch calls the RoomPlayerAddedEvent overload of a
 * GlobalEventListener.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host tells clients about a player in the room.
    /// </summary>
    public class RoomPlayerAddedEvent : Bolt.Event
    {
        public IProtocolToken Identity;
        public IProtocolToken Character;
        public IProtocolToken Customization;
        public bool LateJoiner;

        public static RoomPlayerAddedEvent Create(GlobalTargets targets)
        {
            RoomPlayerAddedEvent evnt = new RoomPlayerAddedEvent();
            evnt.Target(targets);
            return evnt;
        }

        public static RoomPlayerAddedEvent Create(BoltConnection connection)
        {
            RoomPlayerAddedEvent evnt = new RoomPlayerAddedEvent();
            evnt.Target(connection);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
