/*
 * Bolt global event carrying an fx Id and a protocol token Data; Create sets its targets, and
 * Dispatch forwards the event.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// Stops an fx on the other peers.
    /// </summary>
    public class StopFxEvent : Bolt.Event
    {
        public int Id;
        public IProtocolToken Data;

        public static StopFxEvent Create(GlobalTargets targets)
        {
            StopFxEvent evnt = new StopFxEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // Listeners that are not a GlobalEventListener are skipped; the rest get the OnEvent
            // overload for StopFxEvent.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
