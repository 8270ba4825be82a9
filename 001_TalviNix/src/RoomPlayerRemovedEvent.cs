/*
 * Bolt global event carrying GroupId, LocalId and the KeepCharacter flag; Create sets its targets,
 * and Bolt calls Dispatch for each listener.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host removes a player from the room on every peer.
    /// </summary>
    public class RoomPlayerRemovedEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;
        public bool KeepCharacter;

        public static RoomPlayerRemovedEvent Create(GlobalTargets targets)
        {
            RoomPlayerRemovedEvent evnt = new RoomPlayerRemovedEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // Non-GlobalEventListener listeners are skipped; the call binds to the OnEvent
            // overload for RoomPlayerRemovedEvent.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
