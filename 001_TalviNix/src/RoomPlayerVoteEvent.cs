/*
 * Bolt global event carrying an Option number with GroupId and LocalId; Create sets its targets
 * before the event is sent.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A peer reports a player's vote to the host.
    /// </summary>
    public class RoomPlayerVoteEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;
        public int Option;

        public static RoomPlayerVoteEvent Create(GlobalTargets targets)
        {
            RoomPlayerVoteEvent evnt = new RoomPlayerVoteEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // Listeners that are not a GlobalEventListener get nothing; the rest receive the event
            // through their OnEvent overload for this type.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
