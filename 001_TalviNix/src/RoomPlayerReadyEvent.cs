/*
 * Bolt global event carrying the Ready flag with GroupId and LocalId; Create applies the targets,
 * and Dispatch forwards the event to each listener.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A peer reports a player's ready flag to the host.
    /// </summary>
    public class RoomPlayerReadyEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;
        public bool Ready;

        public static RoomPlayerReadyEvent Create(GlobalTargets targets)
        {
            RoomPlayerReadyEvent evnt = new RoomPlayerReadyEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // Other listener types are silently ignored; the OnEvent call resolves to this event's
            // overload at compile time.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
