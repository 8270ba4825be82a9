// Stand-in for Bolt's Command: one tick of controller input, queued on an entity and executed by its owner.
namespace Bolt
{
    public abstract class Command
    {
        /// <summary>True only during the first ExecuteCommand call for this command.</summary>
        public bool IsFirstExecution { get; internal set; }

        /// <summary>The command as the host receives it from a remote controller.</summary>
        internal Command WireCopy()
        {
            return (Command)MemberwiseClone();
        }
    }
}
