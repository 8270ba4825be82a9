/*
 * Bolt global event carrying AwardId, GroupId and LocalId; Create sets its targets, and Bolt calls
 * Dispatch once per listener.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A player's award at the end of a match.
    /// </summary>
    public class RoomPlayerAwardEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;
        public int AwardId;

        public static RoomPlayerAwardEvent Create(GlobalTargets targets, ReliabilityModes reliability)
        {
            RoomPlayerAwardEvent evnt = new RoomPlayerAwardEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // Listeners other than GlobalEventListener are skipped; OnEvent(this) binds to the
            // overload taking this event type.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
