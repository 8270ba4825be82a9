namespace TalviNix {
    /// <summary>
    /// A step of a campaign chapter that is played as a match of its own: the intro mode spawns
    /// fresh characters for it instead of joining the ones left by the step before.
    /// </summary>
    public class MatchSequence : GameSequence {
    }
}
