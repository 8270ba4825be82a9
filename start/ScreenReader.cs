using System;
using System.Collections.Generic;
using System.Linq;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TalviNix.Start
{
    /// <summary>
    /// The player's eyes: a typed line "?" (or "?Name", the screens whose name holds Name) prints each screen on view
    /// (an active menu or HUD; "(covered)" when another screen is on top of it), then the texts it shows (none that a
    /// canvas group hides, at alpha 0), its bars' fill (the filled images: the parts named ...Bar, ...Timer or fill...),
    /// the named sprites its images show (e.g. an item's icon), its sliders' values and the buttons that can be clicked,
    /// each under the names of its object's parent and its own.
    /// </summary>
    public static class ScreenReader
    {
        public const char Prefix = '?';

        /// <summary>Prints the screens if the line asks to; false if it is not such a line.</summary>
        public static bool Handle(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line[0] != Prefix) return false;
            Print(line.Substring(1).Trim());
            return true;
        }

        /// <summary>The screens on view (active menus and HUDs, covered or not) whose name holds the filter.</summary>
        public static IEnumerable<Menu> OnView(string filter = "")
            => Object.FindObjectsOfType<Menu>().Where(m => m.gameObject.activeInHierarchy && m.name.Contains(filter));

        public static void Print(string filter = "")
        {
            foreach (Menu menu in OnView(filter))
            {
                Console.Out.WriteLine("[Screen] " + menu.name + (menu.IsActive ? "" : " (covered)"));
                foreach (Component text in menu.GetComponentsInChildren<Component>().Where(c => (c is TMP_Text || c is Text) && _Seen(c)))
                {
                    string value = text is TMP_Text tmp ? tmp.text : ((Text)text).text;
                    if (!string.IsNullOrEmpty(value)) Console.Out.WriteLine("  " + text.transform.parent.name + "." + text.name + ": " + value);
                }
                foreach (Image bar in menu.GetComponentsInChildren<Image>().Where(_IsBar))
                    Console.Out.WriteLine("  " + bar.transform.parent.name + "." + bar.name + ": " + Mathf.RoundToInt(bar.fillAmount * 100f) + "%");
                foreach (Image icon in menu.GetComponentsInChildren<Image>().Where(i => i.sprite != null && !string.IsNullOrEmpty(i.sprite.name)))
                    Console.Out.WriteLine("  " + icon.transform.parent.name + "." + icon.name + ": " + icon.sprite.name);
                foreach (Slider slider in menu.GetComponentsInChildren<Slider>())
                    Console.Out.WriteLine("  " + slider.transform.parent.name + "." + slider.name + ": " + slider.value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                string buttons = string.Join(" ", menu.GetComponentsInChildren<Button>().Where(b => b.IsInteractable()).Select(b => "@" + b.name));
                if (buttons.Length > 0) Console.Out.WriteLine("  buttons: " + buttons);
            }
        }

        /// <summary>Whether no canvas group over it hides it (alpha 0, as a hidden player panel or a fading screen).</summary>
        private static bool _Seen(Component c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
                if (t.GetComponents<CanvasGroup>().Any(g => g.alpha <= 0f)) return false;
            return true;
        }

        private static bool _IsBar(Image image)
            => image.name.EndsWith("Bar", StringComparison.OrdinalIgnoreCase) || image.name.EndsWith("Timer", StringComparison.Ordinal)
               || image.name.StartsWith("fill", StringComparison.OrdinalIgnoreCase);
    }
}
