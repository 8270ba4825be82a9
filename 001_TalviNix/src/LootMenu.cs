/*
 * Declares the loot menu with no behaviour beyond SimpleMenu.
 */
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    class LootMenu : SimpleMenu<LootMenu>
    {
    }
}
