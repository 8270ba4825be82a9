/*
 * Opens the awards menu as soon as this menu manager starts.
 */
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class AwardsMenuManager : MenuManager
    {
        void Start()
        {
            SimpleMenu<AwardsMenu>.Show();
        }
    }
}
