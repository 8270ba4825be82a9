/*
 * Carries only the GroupId of the group to integrate; Create sets the targets, and Dispatch routes
 * the event to the GroupIntegrationEvent overload of a GlobalEventListener and skips listeners of
 * other types.
 */
using Bolt;

namespace TalviNix
{
    /// <summary>
    /// The host integrates a late-joining group into the match.
    /// </summary>
    public class GroupIntegrationEvent : Bolt.Event
    {
        public int GroupId;

        public static GroupIntegrationEvent Create(GlobalTargets targets)
        {
            GroupIntegrationEvent evnt = new GroupIntegrationEvent();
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
