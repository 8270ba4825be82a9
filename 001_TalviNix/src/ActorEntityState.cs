namespace TalviNix
{
    /// <summary>
    /// The IActorEntityState of an entity: a property set to a new value runs its callbacks.
    /// </summary>
    public class ActorEntityState : Bolt.NetworkState, IActorEntityState
    {
        int _state;
        float _hitPoints;

        public Bolt.NetworkTransform Transform { get; } = new Bolt.NetworkTransform();

        public int State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    Changed("State");
                }
            }
        }

        public float HitPoints
        {
            get { return _hitPoints; }
            set
            {
                if (_hitPoints != value)
                {
                    _hitPoints = value;
                    Changed("HitPoints");
                }
            }
        }
    }
}
