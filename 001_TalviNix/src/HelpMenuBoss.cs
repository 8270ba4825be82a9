/*
 * Boss help menu that maps menu indices 0 to 4 to five subpages: Bread, Jack, Dice, Fortress and
 * Plunger, in that order. Previewing an index calls that subpage's Show with true, and entering it
 * calls Show with false; any other index only runs the base behaviour.
 */
using UnityEngine;

namespace TalviNix
{
    public class HelpMenuBoss : PreviewMenu<HelpMenuBoss>
    {
        public override void OnPreviewSubmenu(int idx)
        {
            base.OnPreviewSubmenu(idx);
            switch(idx)
            {
                case 0:
                    PreviewSubMenu<HelpMenuBossBread>.Show(true);
                    break;
                case 1:
                    PreviewSubMenu<HelpMenuBossJack>.Show(true);
                    break;
                case 2:
                    PreviewSubMenu<HelpMenuBossDice>.Show(true);
                    break;
                case 3:
                    PreviewSubMenu<HelpMenuBossFortress>.Show(true);
                    break;
                case 4:
                    PreviewSubMenu<HelpMenuBossPlunger>.Show(true);
                    break;
            }
        }

        /// <summary>
        /// Must keep the same index order as OnPreviewSubmenu, so entering opens the page that was
        /// previewed.
        /// </summary>
        public override void OnEnterSubmenu(int idx)
        {
            base.OnEnterSubmenu(idx);
            switch(idx)
            {
                case 0:
                    PreviewSubMenu<HelpMenuBossBread>.Show(false);
                    break;
                case 1:
                    PreviewSubMenu<HelpMenuBossJack>.Show(false);
                    break;
                case 2:
                    PreviewSubMenu<HelpMenuBossDice>.Show(false);
                    break;
                case 3:
                    PreviewSubMenu<HelpMenuBossFortress>.Show(false);
                    break;
                case 4:
                    PreviewSubMenu<HelpMenuBossPlunger>.Show(false);
                    break;
            }
        }
    }
}
