/*
 * The two Create overloads give two ways to address the event: by GlobalTargets or to one
 * BoltConnection. Both build the same event, and the caller then sets EventId and the EventData
 * token. Either way, Dispatch hands the event to the PlayfabEvent overload of a
 * GlobalEventListener.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// Tournament data handed between the host and a client; EventId is a PlayFabEventType.
    /// </summary>
    public class PlayfabEvent : Bolt.Event
    {
        public int EventId;
        public IProtocolToken EventData;

        public static PlayfabEvent Create(GlobalTargets targets, ReliabilityModes reliability)
        {
            PlayfabEvent evnt = new PlayfabEvent();
            evnt.Target(targets);
            return evnt;
        }

        public static PlayfabEvent Create(BoltConnection connection, ReliabilityModes reliability)
        {
            PlayfabEvent evnt = new PlayfabEvent();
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
