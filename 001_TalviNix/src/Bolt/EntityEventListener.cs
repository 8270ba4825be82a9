using TalviNix;

namespace Bolt
{
    /// <summary>
    /// An entity component with one OnEvent overload per entity event of the game.
    /// </summary>
    public abstract class EntityEventListener : EntityBehaviour
    {
        public virtual void OnEvent(PlayerRelayEvent evnt)
        {
        }

        public virtual void OnEvent(PlayerRelaySenderEvent evnt)
        {
        }
    }
}
