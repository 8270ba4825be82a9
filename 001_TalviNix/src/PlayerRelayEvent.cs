/*
 * Unlike the global events, Create binds this event to one entity and its EntityTargets, and
 * Dispatch looks for a Bolt.EntityEventListener rather than a GlobalEventListener, so scene
 * listeners never see it; the caller fills ChannelId, EventId and Data.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// An event on a channel of an entity's events relay.
    /// </summary>
    public class PlayerRelayEvent : Bolt.Event
    {
        public int ChannelId;
        public int EventId;
        public IProtocolToken Data;

        public static PlayerRelayEvent Create(BoltEntity entity, EntityTargets targets)
        {
            PlayerRelayEvent evnt = new PlayerRelayEvent();
            evnt.Target(entity, targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            Bolt.EntityEventListener target = listener as Bolt.EntityEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
