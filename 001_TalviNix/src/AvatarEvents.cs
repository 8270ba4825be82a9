
/*
 * Event payload classes, carried as IEventData, for avatar state changes, resource updates, state
 * event results and modifier commands. Each one only holds fields and has no behaviour.
 */
namespace TalviNix
{
    public class AvatarStateEventData : IEventData
    {
        public AvatarState.State state;
        public bool resyncState;
    }

    public class AvatarResourceEventData : IEventData
    {
        public AvatarState.Resource resource;
        public float value;
        public float maxValue;
        public bool increasingValue;
    }

    public class AvatarStateResultEventData : IEventData
    {
        public AvatarState.StateEvents eventId;
        public bool result;
    }

    public class AvatarModifierEventData : IEventData
    {
        public int modifierId;
        public int command;
    }
}
