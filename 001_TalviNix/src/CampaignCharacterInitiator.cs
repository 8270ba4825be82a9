/*
 * Overrides Run so the inherited behaviour proceeds only when a current campaign character exists
 * and its faction and avatar id match the configured avatar.
 */
using UnityEngine;
using TalviNix.Gameplay;


namespace TalviNix
{
	public class CampaignCharacterInitiator : ActionInitiator
	{
		public PlayerParameters avatar;
		public GameObject[] targets;


		public override void Run()
		{
			var character = GameManagers.Progression.Campaign.Current.Character;
			if (character != null && character.faction == avatar.Faction && character.characterDescription.avatarId == avatar.avatarType)
			{
				base.Run();
			}
		}
	}
}
