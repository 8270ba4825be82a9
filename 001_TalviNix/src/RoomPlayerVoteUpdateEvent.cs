/*
 * Bolt global event with the same GroupId, LocalId and Option payload as RoomPlayerVoteEvent, kept
 * as its own type so it reaches a separate OnEvent overload.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host sets a player's vote on every peer.
    /// </summary>
    public class RoomPlayerVoteUpdateEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;
        public int Option;

        public static RoomPlayerVoteUpdateEvent Create(GlobalTargets targets)
        {
            RoomPlayerVoteUpdateEvent evnt = new RoomPlayerVoteUpdateEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // Listeners other than GlobalEventListener are silently skipped.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
