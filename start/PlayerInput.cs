using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The local player's hands, for what a player does with buttons rather than the console: a typed line starting
    /// with '!' names an input action (RewiredConsts.Action) that the local player's input (the Rewired player of the
    /// first local player, id 0) presses for one frame and releases, e.g. "!UIPlayerSubmit" (ready in a lobby slot) or
    /// "!UIGlobalBack" (back out of the top menu); a line starting with '@' names a button of the open screens (its
    /// GameObject's name) that the mouse clicks, e.g. "@Settings"; a line starting with '"' is typed on the keyboard into the
    /// input field being edited and ends with Enter, e.g. "\"mychannel".
    /// </summary>
    public static class PlayerInput
    {
        public const char Prefix = '!';
        public const char ClickPrefix = '@';
        public const char TypePrefix = '"';

        /// <summary>Presses the action or clicks the button the line names; false if it is not a player input line.</summary>
        public static bool Handle(string line)
        {
            line = line.Trim();
            if (line.Length > 0 && line[0] == TypePrefix)
            {
                TypeIntoField(line.Substring(1));
                return true;
            }
            if (line.Length < 2 || (line[0] != Prefix && line[0] != ClickPrefix)) return false;
            if (line[0] == ClickPrefix) Click(line.Substring(1).Trim());
            else Press(line.Substring(1).Trim());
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

        /// <summary>Types the text on the keyboard into the input field being edited (the selected one) and presses Enter.</summary>
        public static bool TypeIntoField(string text)
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            InputField field = selected != null ? selected.GetComponent<InputField>() : null;
            if (field == null || !field.isActiveAndEnabled)
            {
                System.Console.Error.WriteLine("No input field is being edited.");
                return false;
            }
            UIInput.TypeLine(field, text);
            Host.Frame();
            return true;
        }

        /// <summary>
        /// A left click through the event system on the active, interactable button of that name (the last opened of
        /// several); false, with a line saying so, if none can be clicked.
        /// </summary>
        public static bool Click(string buttonName)
        {
            Button button = Object.FindObjectsOfType<Button>().LastOrDefault(b => b.name == buttonName && b.IsInteractable());
            if (button == null)
            {
                System.Console.Error.WriteLine("No button named " + buttonName + " can be clicked.");
                return false;
            }
            var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(button.gameObject, click, ExecuteEvents.pointerClickHandler);
            Host.Frame();
            return true;
        }
    }
}
