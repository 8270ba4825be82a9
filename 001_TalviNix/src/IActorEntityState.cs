namespace TalviNix
{
    /// <summary>
    /// Replicated state of an actor entity: its state id and hit points.
    /// </summary>
    public interface IActorEntityState : Bolt.IState
    {
        Bolt.NetworkTransform Transform { get; }

        int State { get; set; }
        float HitPoints { get; set; }
    }
}
