/*
 * Bolt global event whose score payload is an IProtocolToken in ScoreData, alongside GroupId and
 * LocalId; Create applies the targets.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A player's scores at the end of a match.
    /// </summary>
    public class RoomPlayerScoreEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;
        public IProtocolToken ScoreData;

        public static RoomPlayerScoreEvent Create(GlobalTargets targets, ReliabilityModes reliability)
        {
            RoomPlayerScoreEvent evnt = new RoomPlayerScoreEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // Only GlobalEventListener receivers are handed the event, through the OnEvent
            // overload for this type; others are ignored.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
