using Rewired;
using UnityEngine.Hosting;

namespace TalviNix.Start
{
    /// <summary>
    /// The local player's hands on the controller, for what a player does with buttons rather than the console: a typed
    /// line starting with '!' names an input action (RewiredConsts.Action) that the local player's input (the Rewired
    /// player of the first local player, id 0) presses for one frame and releases, e.g. "!UIPlayerSubmit" (ready in a
    /// lobby slot) or "!UIGlobalBack" (back out of the top menu).
    /// </summary>
    public static class PlayerInput
    {
        public const char Prefix = '!';

        /// <summary>Presses the action the line names if it is a player input line; false if it is not one.</summary>
        public static bool Handle(string line)
        {
            line = line.Trim();
            if (line.Length < 2 || line[0] != Prefix) return false;
            Press(line.Substring(1).Trim());
            return true;
        }

        /// <summary>The action pressed during one frame (read as pressed down in it), then released.</summary>
        public static void Press(string action, int playerId = 0)
        {
            Player player = ReInput.players.GetPlayer(playerId);
            if (ReInput.mapping.GetAction(action) == null)
            {
                System.Console.Error.WriteLine("No input action named " + action + ".");
                return;
            }
            player.SetButtonValue(action, true);
            Host.Frame();
            player.SetButtonValue(action, false);
        }
    }
}
