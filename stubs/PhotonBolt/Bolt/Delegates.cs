// Stand-in for Bolt's callback delegates.
namespace Bolt
{
    /// <summary>Registers a callback to run once Bolt has finished shutting down.</summary>
    public delegate void AddCallback(System.Action callback);

    /// <summary>Runs when a state property changes.</summary>
    public delegate void PropertyCallbackSimple();
}
