/*
 * Holds toggles for categories of hero input. Apply hands this filter to the HeroLocalInput on the
 * given player's hero, but only for hero-faction players whose hero and input component both
 * exist.
 */
using UnityEngine;

namespace TalviNix
{
	public class InputFilter : MonoBehaviour
	{
		public bool movement = true;
		public bool evade = true;

		public bool aim = true;
		public bool autoAim = true;
		public bool manualAim= true;

		public bool primaryAttack = true;
		public bool secondaryAttack = true;

		public bool rageAbility = true;

		public bool classAbility = true;

		public virtual void Apply(IGameRoomPlayer player)
		{
			if (player.Faction == PlayerFaction.HERO)
			{
				var hero = HeroController.Get(GameManagers.Characters.GetPlayerCharacter(player));
				if (hero)
				{
					var input = hero.GetComponent<HeroLocalInput>();
					if (input)
					{
						input.Filter = this;
					}
				}
			}
		}
	}
}
