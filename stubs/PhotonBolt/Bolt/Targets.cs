// Stand-in for Bolt's event target and reliability enums.
namespace Bolt
{
    public enum GlobalTargets
    {
        Everyone,
        Others,
        OnlyServer,
        AllClients
    }

    public enum EntityTargets
    {
        Everyone,
        EveryoneExceptOwner,
        OnlyOwner,
        OnlyController,
        OnlySelf
    }

    /// <summary>Delivery here is in-process, so every event is reliable and ordered.</summary>
    public enum ReliabilityModes
    {
        ReliableOrdered
    }
}
