/*
 * Ends the current match mode with the configured result when run.
 */
namespace TalviNix
{
    using Gameplay;

    public class EndMatchAction : Action
    {
        public MatchMode.MatchResult result;

        public override void Run()
        {
            GameManagers.Match.Mode.EndMatch(result);
        }
    }
}
