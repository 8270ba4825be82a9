/*
 * Same four fields as CharacterChangeEvent; Create sets the targets, the caller fills the fields,
 * and Dispatch passes the event to the CharacterUpdateEvent overload of each GlobalEventListener
 * that receives it.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host sets a player's character on every peer.
    /// </summary>
    public class CharacterUpdateEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;
        public IProtocolToken Character;
        public IProtocolToken Customization;

        public static CharacterUpdateEvent Create(GlobalTargets targets)
        {
            CharacterUpdateEvent evnt = new CharacterUpdateEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // Listeners of other types get null and are skipped.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
