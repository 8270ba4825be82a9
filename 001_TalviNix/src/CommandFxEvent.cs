/*
 * Create picks the targets, the caller sets Id and the Data token, and on each receiver Dispatch
 * passes the event to the CommandFxEvent overload of a GlobalEventListener, skipping other
 * listener types.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// Sends a command to an fx on the other peers.
    /// </summary>
    public class CommandFxEvent : Bolt.Event
    {
        public int Id;
        public IProtocolToken Data;

        public static CommandFxEvent Create(GlobalTargets targets)
        {
            CommandFxEvent evnt = new CommandFxEvent();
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
