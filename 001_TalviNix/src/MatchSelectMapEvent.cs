/*
 * Index is the only field; Create sets the targets, and Dispatch calls the MatchSelectMapEvent
 * overload on each GlobalEventListener and passes over other listener types.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The selected map.
    /// </summary>
    public class MatchSelectMapEvent : Bolt.Event
    {
        public int Index;

        public static MatchSelectMapEvent Create(GlobalTargets targets, ReliabilityModes reliability)
        {
            MatchSelectMapEvent evnt = new MatchSelectMapEvent();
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
