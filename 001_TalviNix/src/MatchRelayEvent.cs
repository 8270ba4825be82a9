/*
 * ChannelId, EventId and the Data token travel together; Create sets global targets, and Dispatch
 * calls the MatchRelayEvent overload of a GlobalEventListener, unlike PlayerRelayEvent, which
 * targets one entity.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A match events channel event.
    /// </summary>
    public class MatchRelayEvent : Bolt.Event
    {
        public int ChannelId;
        public int EventId;
        public IProtocolToken Data;

        public static MatchRelayEvent Create(GlobalTargets targets)
        {
            MatchRelayEvent evnt = new MatchRelayEvent();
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
