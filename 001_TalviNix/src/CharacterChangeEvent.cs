/*
 * Create builds the event and sets its targets, the caller fills GroupId, LocalId and the two
 * tokens, and on receipt Dispatch hands it to the CharacterChangeEvent overload of any
 * GlobalEventListener.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// A peer asks the host to change a player's character.
    /// </summary>
    public class CharacterChangeEvent : Bolt.Event
    {
        public int GroupId;
        public int LocalId;
        public IProtocolToken Character;
        public IProtocolToken Customization;

        public static CharacterChangeEvent Create(GlobalTargets targets, ReliabilityModes reliability)
        {
            CharacterChangeEvent evnt = new CharacterChangeEvent();
            evnt.Target(targets);
            return evnt;
        }

        protected override void Dispatch(object listener)
        {
            // Any other listener type casts to null here and is passed over.
            Bolt.GlobalEventListener target = listener as Bolt.GlobalEventListener;
            if (target != null)
            {
                target.OnEvent(this);
            }
        }
    }
}
