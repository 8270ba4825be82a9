namespace TalviNix
{
    /// <summary>
    /// An object an ObjectPool hands out again once it reports itself available.
    /// </summary>
    public interface IPoolable
    {
        bool IsAvailable();

        /// <summary>
        /// Seconds the pool keeps the object after handing it out; zero or less means the pool's
        /// own aliveTime applies.
        /// </summary>
        float AliveTimeOverride { get; }
    }
}
