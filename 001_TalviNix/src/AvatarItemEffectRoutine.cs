namespace TalviNix
{
    /// <summary>
    /// Id counts of item event payloads: one for an item variable, three for a launched
    /// projectile (EventData_LaunchProjectile.IDIndex).
    /// </summary>
    public static class AvatarItemEffectRoutine
    {
        public const int EV_SetItemVariableEx = 1;
        public const int EV_LaunchProjectile = 3;
    }
}
