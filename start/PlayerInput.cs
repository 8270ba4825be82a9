using System.Collections.Generic;
using System.Linq;
using Rewired;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The local player's hands and eyes, for what a player does with buttons rather than the console: a typed line
    /// starting with '!' names an input action (RewiredConsts.Action) that the local player's input (the Rewired player
    /// of the first local player, id 0) presses for one frame and releases, e.g. "!UIGlobalBack" (back out of the top
    /// menu); a line starting with '@' names a control of the open screens (its GameObject's name, or for a row made at
    /// run time the text it shows) that the mouse uses: "@Settings" clicks a button, "@MasterVolume=0.5" drags a slider
    /// to that value, "@CodeField=ABC" types into the field being edited and presses Enter; a line starting with '?'
    /// prints what the player sees: the open screens, or with a name what that object shows.
    /// </summary>
    public static class PlayerInput
    {
        public const char Prefix = '!';
        public const char ClickPrefix = '@';
        public const char LookPrefix = '?';

        /// <summary>Presses the action, uses the control or looks at the object the line names; false if it is not a player input line.</summary>
        public static bool Handle(string line)
        {
            line = line.Trim();
            if (line.Length < 1 || (line[0] != Prefix && line[0] != ClickPrefix && line[0] != LookPrefix)) return false;
            string rest = line.Substring(1).Trim();
            if (line[0] == LookPrefix) Look(rest);
            else if (rest.Length == 0) return false;
            else if (line[0] == Prefix) Press(rest);
            else if (rest.Contains('=')) Set(rest.Substring(0, rest.IndexOf('=')).Trim(), rest.Substring(rest.IndexOf('=') + 1).Trim());
            else Click(rest);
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
        /// Drags the active, interactable slider of that name to the value, or types the text into the input field of
        /// that name being edited and presses Enter; false, with a line saying so, if there is none.
        /// </summary>
        public static bool Set(string controlName, string value)
        {
            Selectable control = _Find<Selectable>(controlName).LastOrDefault(s => s.IsInteractable() && (s is Slider || s is InputField));
            if (control is Slider slider && float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float number))
                slider.value = number;
            else if (control is InputField field)
                UIInput.TypeLine(field, value);
            else
            {
                System.Console.Error.WriteLine("No slider or input field named " + controlName + " can take " + value + ".");
                return false;
            }
            Host.Frame();
            return true;
        }

        /// <summary>
        /// Prints the open screens (the active one marked with '*'), or what the active object of that name shows: its
        /// slider's value, its field's text and the texts under it.
        /// </summary>
        public static void Look(string objectName)
        {
            if (objectName.Length == 0)
            {
                IEnumerable<string> screens = Object.FindObjectsOfType<Menu>().Select(m => m.GetType().Name + (m.IsActive ? "*" : ""));
                System.Console.Out.WriteLine("Screens: " + string.Join(", ", screens));
                return;
            }
            foreach (Transform t in Object.FindObjectsOfType<Transform>().Where(x => x.name == objectName))
            {
                var shown = new List<string>();
                if (t.GetComponent<Slider>() is Slider slider) shown.Add(slider.value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (t.GetComponent<InputField>() is InputField field) shown.Add(field.text);
                if (t.GetComponent<Selectable>() is Selectable s && !s.IsInteractable()) shown.Add("(not interactable)");
                shown.AddRange(t.GetComponentsInChildren<Text>().Select(x => x.text).Concat(t.GetComponentsInChildren<TMP_Text>().Select(x => x.text))
                    .Where(x => !string.IsNullOrEmpty(x)));
                System.Console.Out.WriteLine(objectName + ": " + string.Join(" | ", shown));
            }
        }

        /// <summary>The active components of that type on objects of that name, or showing that text (rows made at run time).</summary>
        private static IEnumerable<T> _Find<T>(string name) where T : Component
        {
            return Object.FindObjectsOfType<T>().Where(c => c.name == name || c.GetComponentsInChildren<TMP_Text>().Any(x => x.text == name)
                || c.GetComponentsInChildren<Text>().Any(x => x.text == name));
        }
    }
}
