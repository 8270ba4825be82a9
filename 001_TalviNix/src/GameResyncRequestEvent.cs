/*
 * Only GroupId travels with the request; Create sets its targets and Dispatch gives it to the
 * GameResyncRequestEvent overload of any GlobalEventListener, which decides how to answer.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A late client asks the host to resync its group.
    /// </summary>
    public class GameResyncRequestEvent : Bolt.Event
    {
        public int GroupId;

        public static GameResyncRequestEvent Create(GlobalTargets targets, ReliabilityModes reliability)
        {
            GameResyncRequestEvent evnt = new GameResyncRequestEvent();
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
