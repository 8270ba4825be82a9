/*
 * BinaryData carries the parameters as raw bytes, so sender and receiver must agree on their
 * layout; Create sets the targets and Dispatch routes the event to the CustomParamsEvent overload
 * of a GlobalEventListener.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host's custom mode parameters.
    /// </summary>
    public class CustomParamsEvent : Bolt.Event
    {
        public byte[] BinaryData;

        public static CustomParamsEvent Create(GlobalTargets targets, ReliabilityModes reliability)
        {
            CustomParamsEvent evnt = new CustomParamsEvent();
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
