/*
 * Hooks this initiator's Run to the target sequence's play or stop event during Awake, and hooks
 * nothing if the target has no GameSequence.
 */
namespace TalviNix
{
    using Gameplay;

    public class SequenceInitiator : ActionInitiator
    {
        private void Awake()
        {
            var sequence = Target.GetComponent<GameSequence>();

            if (sequence)
            {
                // triggerOnPlay is read only once, in Awake, so changing it later has no effect.
                if (triggerOnPlay)
                    sequence.OnPlay += Run;
                else
                    sequence.OnStop += Run;
            }
        }

        public bool triggerOnPlay = true;
    }
}
