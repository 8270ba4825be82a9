using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A client asks the host to add one of its local players to the room.
    /// </summary>
    public class RoomPlayerJoinEvent : Bolt.Event
    {
        public string Name;
        public int Faction;
        public int LocalId;
        public string PlayFabId;
        public IProtocolToken Character;
        public IProtocolToken Customization;

        public static RoomPlayerJoinEvent Create(GlobalTargets targets)
        {
            RoomPlayerJoinEvent evnt = new RoomPlayerJoinEvent();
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
