/*
 * Id, Moniker and Size describe one group; Create sets the targets and Dispatch calls the
 * RoomGroupAddedEvent overload of a GlobalEventListener. Moniker is a string and stays null unless
 * the sender sets it.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host tells clients about a connected group of players.
    /// </summary>
    public class RoomGroupAddedEvent : Bolt.Event
    {
        public int Id;
        public string Moniker;
        public int Size;

        public static RoomGroupAddedEvent Create(GlobalTargets targets)
        {
            RoomGroupAddedEvent evnt = new RoomGroupAddedEvent();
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
