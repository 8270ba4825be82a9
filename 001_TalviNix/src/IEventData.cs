namespace TalviNix
{
    /// <summary>
    /// Payload of an event on the events bus and the relay channels; listeners cast it to the
    /// type they expect.
    /// </summary>
    public interface IEventData
    {
    }
}
