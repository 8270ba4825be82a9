using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A client asks the host to remove one of its players from the room.
    /// </summary>
    public class RoomPlayerLeaveEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;

        public static RoomPlayerLeaveEvent Create(GlobalTargets targets)
        {
            RoomPlayerLeaveEvent evnt = new RoomPlayerLeaveEvent();
            evnt.Target(targets);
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
