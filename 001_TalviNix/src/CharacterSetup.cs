/*
 * Builds and steps through character descriptions made of avatar id, gadget id and ability flags.
 * When playableCharactersConfig is assigned, each operation is handed to it; otherwise avatars
 * come from the faction's lobby avatar list and hero gadgets from the avatar's rageItems, cycling
 * with wraparound. CharacterManager calls these to create characters and to propose avatar or
 * gadget changes.
 */
using UnityEngine;
using System;

namespace TalviNix
{
	public class CharacterSetup : MonoBehaviour
	{
		public PlayableCharactersConfig playableCharactersConfig;

		CharacterManager _characterManager;

		private void Awake()
		{
			_characterManager = GetComponent<CharacterManager>();
		}

		public virtual PlayableCharacterDescription[] GetAllPlayableCharacters(PlayerFaction faction, int aiLevel, Predicate<PlayableCharacterDescription> extraPredicate = null)
		{
			if (playableCharactersConfig)
			{
				return playableCharactersConfig.GetAllPlayableCharacters(faction, aiLevel, extraPredicate);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// A null pick from the config is logged and falls through to the local path. There, an
		/// avatarType above 0 forces that avatar, while 0 or below picks a random one; ability
		/// flags start at 0.
		/// </summary>
		public virtual CharacterDescription CreateCharacter(PlayerFaction faction, int aiLevel = 0, int avatarType = 0)
		{
			CharacterDescription desc;
			if(playableCharactersConfig != null)
			{
				desc = playableCharactersConfig.GetRandomCharacter(faction, aiLevel);
				if (desc != null)
				{
					return desc;
				}
				else
				{
					Debug.LogError("Impossible to create a character given the PlayableCharacterConfig specifications");
				}
			}

			desc = new CharacterDescription();
			desc.avatarId = avatarType <= 0 ? _GetRandomAvatar(faction) : avatarType;
			desc.gadgetId = _GetDefaultGadget(faction, desc.avatarId); 
			desc.abilityFlags = 0;

			return desc;
		}

		public virtual CharacterDescription ChangeAvatar(IGameRoomPlayer player, CharacterDescription currentDescription, bool next)
		{
			int dir = next ? 1 : -1;

			if (playableCharactersConfig != null)
			{
				return playableCharactersConfig.GetNextCharacter(player.Faction, currentDescription, next, player.Description.aiLevel);
			}

			AvatarLobbyConfiguration[] availableAvatars = GameManagers.Avatars.GetAvatars(player.Faction);
			if (availableAvatars == null)
			{
				return null;
			}

			int currentIndex = Array.FindIndex(availableAvatars, p => p.avatarType == currentDescription.avatarId);
			if (currentIndex != -1)
			{
				// Adding Length keeps the sum non-negative before the modulo: index 0 stepping
				// back in 4 avatars gives (0 - 1 + 4) % 4 = 3. An avatar not in the list gives
				// null.
				int newIndex = (currentIndex + dir + availableAvatars.Length) % availableAvatars.Length;

				CharacterDescription newDesc = new CharacterDescription();
				newDesc.avatarId = availableAvatars[newIndex].avatarType;
				newDesc.gadgetId = _GetDefaultGadget(player.Faction, newDesc.avatarId);
				newDesc.abilityFlags = 0;
				return newDesc;
			}

			return null;
		}

		/// <summary>
		/// Without a config only heroes can cycle gadgets; bosses, or a gadget not in rageItems,
		/// give null.
		/// </summary>
		public virtual CharacterDescription ChangeGadget(IGameRoomPlayer player, CharacterDescription currentDescription, bool next)
		{
			if (playableCharactersConfig != null)
			{
				return playableCharactersConfig.GetNextGadget(player.Faction, currentDescription, next, player.Description.aiLevel);
			}

			int dir = next ? 1 : -1;

			if (player.Faction == PlayerFaction.HERO)
			{
				HeroParameters parameters = GameManagers.Avatars.GetParameters(player.Faction, currentDescription.avatarId) as HeroParameters;
				int currentIndex = Array.FindIndex(parameters.rageItems, item => item == currentDescription.gadgetId);
				if (currentIndex != -1)
				{
					// Example: 3 rage items, index 2, forward gives (2 + 1 + 3) % 3 = 0.
					int newIndex = (currentIndex + dir + parameters.rageItems.Length) % parameters.rageItems.Length;
					return new CharacterDescription
					{
						avatarId = currentDescription.avatarId,
						gadgetId = parameters.rageItems[newIndex],
						abilityFlags = currentDescription.abilityFlags
					};
				}
			}

			return null;
		}

		/// <summary>
		/// A hero defaults to its first rage item; a boss gets 0; any other faction gets -1.
		/// </summary>
		private int _GetDefaultGadget(PlayerFaction faction, int avatarId)
		{
			switch (faction)
			{
				case PlayerFaction.HERO:
					return (GameManagers.Avatars.GetParameters(PlayerFaction.HERO, avatarId) as HeroParameters).rageItems[0];
				
				case PlayerFaction.BOSS:
				{
					var parameters = GameManagers.Avatars.GetParameters(PlayerFaction.BOSS, avatarId);
					if (parameters is MinotaurBossParameters)
					{
						return 0;
					}
					return 0;
				}
			}

			return -1;
		}

		private int _GetRandomAvatar(PlayerFaction faction)
		{
			if (faction == PlayerFaction.NONE) return -1;

			AvatarLobbyConfiguration[] availableAvatars = GameManagers.Avatars.GetAvatars(faction);
			if (availableAvatars == null)
			{
				return -1;
			}

			int avatarId = -1;
			// Random.Range with int bounds excludes the upper one, so every index from 0 to Length
			// - 1 can be picked.
			avatarId = availableAvatars[UnityEngine.Random.Range(0, availableAvatars.Length)].avatarType;
			return avatarId;
		}
	}
}
