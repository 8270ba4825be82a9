// The host's keyboard on the UI stand-in (not Unity API): typing into the input field being edited, and Enter.
using UnityEngine.UI;

namespace UnityEngine.Hosting
{
    public static class UIInput
    {
        /// <summary>Types the characters into the field, as a player types them while it is being edited
        /// (nothing happens if it is not).</summary>
        public static void Type(InputField field, string chars) => field.Type(chars ?? "");

        /// <summary>Presses Enter in the field: an edit in progress ends and onEndEdit gets the text.</summary>
        public static void PressEnter(InputField field) => field.Enter();

        /// <summary>Types a line and presses Enter.</summary>
        public static void TypeLine(InputField field, string line)
        {
            Type(field, line);
            PressEnter(field);
        }
    }
}
