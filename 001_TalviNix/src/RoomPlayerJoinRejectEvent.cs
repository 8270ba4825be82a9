using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host refuses a client's join request for one of its local players.
    /// </summary>
    public class RoomPlayerJoinRejectEvent : Bolt.Event
    {
        public int LocalId;

        public static RoomPlayerJoinRejectEvent Create(BoltConnection connection)
        {
            RoomPlayerJoinRejectEvent evnt = new RoomPlayerJoinRejectEvent();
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
