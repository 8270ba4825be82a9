namespace TalviNix
{
    /// <summary>
    /// Slots of a launch-projectile payload: the fx ids in ids, the source and target positions in
    /// data.
    /// </summary>
    public static class EventData_LaunchProjectile
    {
        public enum IDIndex { Id, EffectId, SpawnFxId }
        public enum DataIndex { SourceX, SourceY, SourceZ, TargetX, TargetY, TargetZ }
    }
}
