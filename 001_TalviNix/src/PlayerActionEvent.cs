using Bolt;

namespace TalviNix
{
    /// <summary>
    /// An action for the controller of a player entity.
    /// </summary>
    public class PlayerActionEvent : Bolt.Event
    {
        public BoltEntity Player;
        public int Action;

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
