/*
 * Carries only the Id of the group that left; Create sets the targets, and Dispatch calls the
 * RoomGroupRemovedEvent overload on each GlobalEventListener and ignores other listener types.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host tells clients that a group left.
    /// </summary>
    public class RoomGroupRemovedEvent : Bolt.Event
    {
        public int Id;

        public static RoomGroupRemovedEvent Create(GlobalTargets targets)
        {
            RoomGroupRemovedEvent evnt = new RoomGroupRemovedEvent();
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
