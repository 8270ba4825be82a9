/*
 * Tells the GameSequenceChain on the target to skip the sequence at index, and does nothing if the
 * target has no chain.
 */
namespace TalviNix
{
    using Gameplay;

    public class ChainSkipAction : Action
    {
        public int index;

        public override void Run()
        {
            var chain = Target.GetComponent<GameSequenceChain>();

            if(chain)
            {
                chain.SkipSequenceIndex(index);
            }
        }
    }
}
