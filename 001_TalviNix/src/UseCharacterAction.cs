/*
 * When run, preloads the named character's avatar and then uses that character, provided the match
 * mode has a character collection.
 */
using UnityEngine;
using TalviNix.Gameplay;

namespace TalviNix
{
	public class UseCharacterAction : Action
	{
		public string characterName;

		public override void Run()
		{
			var cc = GameManagers.Match.Mode.GetComponent<CharacterCollection>();
			if (cc)
			{
				cc.PreloadAvatar(characterName);
				cc.UseCharacter(characterName, null);
			}
		}
	}
}
