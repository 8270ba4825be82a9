/*
 * Plays or stops the GameSequence on the target, depending on the play flag, and does nothing when
 * the target has no GameSequence.
 */
namespace TalviNix
{
    using Gameplay;

    public class SequenceAction : Action
    {
        public bool play;

        public override void Run()
        {
            var sequenceContainer = Target.GetComponent<GameSequence>();

            if (sequenceContainer)
            {
                if (play)
                    sequenceContainer.Play();
                else
                    sequenceContainer.Stop();
            }
        }
    }
}
