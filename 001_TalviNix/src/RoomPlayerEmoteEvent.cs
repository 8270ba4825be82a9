/*
 * Bolt global event carrying an Emote number with GroupId and LocalId; Create sets its targets
 * before the event is sent.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A player plays an emote.
    /// </summary>
    public class RoomPlayerEmoteEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;
        public int Emote;

        public static RoomPlayerEmoteEvent Create(GlobalTargets targets)
        {
            RoomPlayerEmoteEvent evnt = new RoomPlayerEmoteEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // Only GlobalEventListener receivers get it, through their OnEvent overload for this
            // type.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
