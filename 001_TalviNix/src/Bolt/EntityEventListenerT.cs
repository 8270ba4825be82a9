namespace Bolt
{
    /// <summary>
    /// An entity event listener whose entity carries the state TState.
    /// </summary>
    public abstract class EntityEventListener<TState> : EntityEventListener
    {
        public TState state
        {
            get { return entity.GetState<TState>(); }
        }
    }
}
