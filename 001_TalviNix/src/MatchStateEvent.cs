/*
 * State travels as a plain int, so sender and receiver must agree on what each number means;
 * Create sets the targets and Dispatch calls the MatchStateEvent overload of a
 * GlobalEventListener.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host's new match state.
    /// </summary>
    public class MatchStateEvent : Bolt.Event
    {
        public int State;

        public static MatchStateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
        {
            MatchStateEvent evnt = new MatchStateEvent();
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
