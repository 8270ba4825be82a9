using Bolt;

namespace TalviNix
{
    /// <summary>
    /// An event with a sender id on a channel of an entity's events relay.
    /// </summary>
    public class PlayerRelaySenderEvent : Bolt.Event
    {
        public int ChannelId;
        public int EventId;
        public int SenderId;
        public IProtocolToken Data;

        public static PlayerRelaySenderEvent Create(BoltEntity entity, EntityTargets targets)
        {
            PlayerRelaySenderEvent evnt = new PlayerRelaySenderEvent();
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
