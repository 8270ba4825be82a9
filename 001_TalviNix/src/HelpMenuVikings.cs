/*
 * Help menu that maps submenu indices 0 to 3 onto the movement, attack, rage and team-up submenus.
 * Previewing an index calls Show(true) on that submenu, and entering it calls Show(false). Any
 * other index runs only the base behaviour.
 */
namespace TalviNix
{
	public class HelpMenuVikings : PreviewMenu<HelpMenuVikings>
	{
		public override void OnPreviewSubmenu(int idx)
		{
			base.OnPreviewSubmenu(idx);

			switch (idx)
			{
				case 0:
					PreviewSubMenu<HelpMenuVikingsMovement>.Show(true);
					break;
				case 1:
					PreviewSubMenu<HelpMenuVikingsAttack>.Show(true);
					break;
				case 2:
					PreviewSubMenu<HelpMenuVikingsRage>.Show(true);
					break;
				case 3:
					PreviewSubMenu<HelpMenuVikingsTeamups>.Show(true);
					break;
			}
		}

		public override void OnEnterSubmenu(int idx)
		{
			base.OnEnterSubmenu(idx);

			switch (idx)
			{
				case 0:
					PreviewSubMenu<HelpMenuVikingsMovement>.Show(false);
					break;
				case 1:
					PreviewSubMenu<HelpMenuVikingsAttack>.Show(false);
					break;
				case 2:
					PreviewSubMenu<HelpMenuVikingsRage>.Show(false);
					break;
				case 3:
					PreviewSubMenu<HelpMenuVikingsTeamups>.Show(false);
					break;
			}
		}
	}
}
