// Stand-in for Bolt's Event: a message created for a target and delivered to the listeners the target names.
using System.Reflection;
using BoltInternal;

namespace Bolt
{
    /// <summary>
    /// Subclasses (the events compiled from the game's assets) hold the fields and hand the event
    /// to their listener's OnEvent overload in Dispatch. Local listeners get the event at the next
    /// Bolt poll after Send.
    /// </summary>
    public abstract class Event
    {
        internal enum Kind
        {
            Global,
            Connection,
            Entity
        }

        internal Kind kind;
        internal GlobalTargets globalTargets;
        internal BoltConnection connection;
        internal BoltEntity entity;
        internal EntityTargets entityTargets;

        /// <summary>The connection the event came from; null when this peer raised it.</summary>
        public BoltConnection RaisedBy { get; internal set; }

        protected void Target(GlobalTargets targets)
        {
            kind = Kind.Global;
            globalTargets = targets;
        }

        protected void Target(BoltConnection target)
        {
            kind = Kind.Connection;
            connection = target;
        }

        protected void Target(BoltEntity target, EntityTargets targets)
        {
            kind = Kind.Entity;
            entity = target;
            entityTargets = targets;
        }

        public void Send()
        {
            BoltCore.Send(this);
        }

        /// <summary>Calls the listener's OnEvent overload for this event's type.</summary>
        protected internal abstract void Dispatch(object listener);

        /// <summary>
        /// The event as a remote peer receives it: a copy whose tokens went through their bytes.
        /// </summary>
        internal Event WireCopy()
        {
            Event copy = (Event)MemberwiseClone();
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (typeof(IProtocolToken).IsAssignableFrom(field.FieldType))
                {
                    field.SetValue(copy, Tokens.RoundTrip((IProtocolToken)field.GetValue(this)));
                }
            }
            return copy;
        }
    }
}
