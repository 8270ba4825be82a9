namespace TalviNix
{
    /// <summary>
    /// Payload of an avatar state event; tryResync marks an event that should be sent again to a
    /// machine that joins or resyncs later.
    /// </summary>
    public class StateEventData : IEventData
    {
        public bool tryResync;
    }
}
