/*
 * Bolt global event with the same GroupId, LocalId and Ready payload as RoomPlayerReadyEvent, but
 * as a separate type, so listeners receive it through a different OnEvent overload.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host sets a player's ready flag on every peer.
    /// </summary>
    public class RoomPlayerReadyUpdateEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;
        public bool Ready;

        public static RoomPlayerReadyUpdateEvent Create(GlobalTargets targets)
        {
            RoomPlayerReadyUpdateEvent evnt = new RoomPlayerReadyUpdateEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // A listener that is not a GlobalEventListener never sees this event.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
