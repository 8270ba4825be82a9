using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rewired;
using TMPro;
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
    /// GameObject's name, or for a row made at run time the text it shows) that the mouse clicks, e.g. "@Settings", or
    /// with "=value" a slider it drags to that value, e.g. "@MasterVolume=0.4"; a line starting with '"' is typed on the
    /// keyboard into the input field being edited and ends with Enter, e.g. "\"mychannel".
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
            int eq = line.IndexOf('=');
            if (line[0] == ClickPrefix && eq > 0) Drag(line.Substring(1, eq - 1).Trim(), line.Substring(eq + 1).Trim());
            else if (line[0] == ClickPrefix) Click(line.Substring(1).Trim());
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
            Button button = _Find<Button>(buttonName).LastOrDefault(b => b.IsInteractable());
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

        /// <summary>
        /// Drags the active, interactable slider of that name to the value; false, with a line saying so, if there is
        /// none or the value is not a number.
        /// </summary>
        public static bool Drag(string sliderName, string value)
        {
            Slider slider = _Find<Slider>(sliderName).LastOrDefault(s => s.IsInteractable());
            if (slider == null || !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
            {
                System.Console.Error.WriteLine("No slider named " + sliderName + " can be dragged to " + value + ".");
                return false;
            }
            slider.value = number;
            Host.Frame();
            return true;
        }

        /// <summary>The active components of that type on objects of that name, or showing that text (rows made at run time).</summary>
        private static IEnumerable<T> _Find<T>(string name) where T : Component
        {
            return Object.FindObjectsOfType<T>().Where(c => c.name == name || c.GetComponentsInChildren<Text>().Any(t => t.text == name)
                || c.GetComponentsInChildren<TMP_Text>().Any(t => t.text == name));
        }
    }
}
