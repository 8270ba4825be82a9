/*
 * Opens a URL through Application.OpenURL, and Show reports true whatever the outcome.
 */
using UnityEngine;

namespace TalviNix
{
    public class SwitchWebApplet
    {
        public static bool Show(string url)
        {
            Application.OpenURL(url);
            return true;
        }
    }
}
