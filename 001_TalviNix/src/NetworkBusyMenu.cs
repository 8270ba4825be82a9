/*
 * Adds a parameterless FadeIn that fades the busy menu in over half a second with no callbacks.
 */
using TalviNix.Game;
using TalviNix.UI;

using UnityEngine;

namespace TalviNix
{
    public class NetworkBusyMenu : FadeMenu<NetworkBusyMenu>
    {
        //====================================
        //interface
        public static void FadeIn()
        {
            FadeIn(0.5f, null, null);
        }
    }
}
