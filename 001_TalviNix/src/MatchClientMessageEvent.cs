/*
 * EventId and the EventData token travel as a pair; Create sets the targets, the caller fills both
 * fields, and Dispatch routes the event to the MatchClientMessageEvent overload of any
 * GlobalEventListener.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A client message to the host, such as its map pool contribution.
    /// </summary>
    public class MatchClientMessageEvent : Bolt.Event
    {
        public int EventId;
        public IProtocolToken EventData;

        public static MatchClientMessageEvent Create(GlobalTargets targets, ReliabilityModes reliability)
        {
            MatchClientMessageEvent evnt = new MatchClientMessageEvent();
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
