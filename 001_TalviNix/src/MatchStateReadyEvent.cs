using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A peer reports to the host that it finished a match state.
    /// </summary>
    public class MatchStateReadyEvent : Bolt.Event
    {
        public int State;

        public static MatchStateReadyEvent Create(GlobalTargets targets, ReliabilityModes reliability)
        {
            MatchStateReadyEvent evnt = new MatchStateReadyEvent();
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
