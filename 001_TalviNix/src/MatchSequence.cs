namespace TalviNix {
    /// <summary>
    /// A step of a campaign chapter that is played as a match of its own: the intro mode spawns
    /// fresh characters for it instead of joining the ones left by the step before.
    /// </summary>
    public class MatchSequence : GameSequence {
        /// <summary>
        /// The characters the step uses (those its actions marked on play) join the room without
        /// their avatars, so the match can be started from SETUP; the mode spawns them at INIT.
        /// </summary>
        public override void Play() {
            base.Play();
            GameManagers.Match.Mode.GetComponent<CharacterCollection>().JoinCharacters(false, true, false);
        }
    }
}
