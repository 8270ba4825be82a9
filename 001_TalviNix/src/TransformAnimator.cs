namespace TalviNix
{
    /// <summary>
    /// Animation event ids sent to the avatar geometry by number: EventN is id N, so Event2 to
    /// Event6 are BossGeometry.AnimationEvent's Attack to SpecialAttackTrigger, and the ids from 51
    /// up reach only the geometry's listeners.
    /// </summary>
    public static class TransformAnimator
    {
        public static class AnimatorEvent
        {
            public const int Event2 = 2, Event3 = 3, Event4 = 4, Event5 = 5, Event6 = 6;
            public const int Event51 = 51, Event52 = 52, Event53 = 53, Event54 = 54, Event55 = 55;
        }
    }
}
