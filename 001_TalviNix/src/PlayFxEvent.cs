/*
 * Id, Type and the Data token travel together; Create sets the targets, and on receipt Dispatch
 * calls the PlayFxEvent overload of a GlobalEventListener and does nothing for other listener
 * types.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// Plays an fx on the other peers.
    /// </summary>
    public class PlayFxEvent : Bolt.Event
    {
        public int Id;
        public int Type;
        public IProtocolToken Data;

        public static PlayFxEvent Create(GlobalTargets targets)
        {
            PlayFxEvent evnt = new PlayFxEvent();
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
