/*
 * Implements ICharacterManager by forwarding to the CharacterManager on the same GameObject, and
 * stays registered as GameManagers.Characters from Awake until destroyed. It adds spawn handling:
 * each spawned entity gets an EventsRelay and is moved to the mode's start spawn point. It listens
 * to OnCharacterChange and applies only non-preview descriptions through SetCharacterData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TalviNix.Progression;

namespace TalviNix
{
	public class LocalCharacterManager : MonoBehaviour, ICharacterManager
	{
		CharacterManager _characterManager;
		System.Action _charactersSpawned;

		private void Awake()
		{
			_characterManager = GetComponent<CharacterManager>();
			// Set in Awake so other objects can find it by their Start.
			GameManagers.Characters = this;
		}

		private void Start()
		{
			_characterManager.OnCharacterChange += _OnCharacterChange;
		}

		private void OnDestroy()
		{
			// Entities are destroyed before the global reference is cleared.
			DestroyCharacters();

			GameManagers.Characters = null;
		}
		public PlayableCharacterDescription[] GetAllPlayableCharacters(PlayerFaction faction, int aiLevel, Predicate<PlayableCharacterDescription> extraPredicate = null)
		{
			return _characterManager.GetAllPlayableCharacters(faction, aiLevel, extraPredicate); 
		}

		public CharacterDescription CreateDescription(PlayerFaction faction, int aiLevel = 0)
		{
			return _characterManager.CreateDescription(faction, aiLevel);
		}

		public IPlayerCharacter AttachToPlayer(IGameRoomPlayer player, CharacterDescription description, CustomizationConfig customization)
		{
			return _characterManager.AddCharacter(player, description, customization);
		}

		public void DeatchFromPlayer(IGameRoomPlayer player)
		{
			_characterManager.RemoveCharacter(player);
		}

		public IPlayerCharacter GetPlayerCharacter(IGameRoomPlayer player)
		{
			return _characterManager.GetPlayerCharacter(player);
		}

		public void ChangeAvatar(IGameRoomPlayer player, bool forward,
								 Func<FactionAvatar, CustomizationConfig> CustomizationProvider = null)
		{
			_characterManager.ChangeAvatar(player, forward, CustomizationProvider);
		}

		public void PreloadAvatar(PlayerFaction faction, int avatarId)
		{
			_characterManager.PreloadAvatar(faction, avatarId);
		}

		public void ChangeGadget(IGameRoomPlayer player, bool forward)
		{
			_characterManager.ChangeGadget(player, forward);
		}

		public void SpawnCharacters()
		{
			_characterManager.SpawnCharacters(_OnCharacterSpawn);
			// Fires as soon as the spawn loop returns; characters still loading spawn later, so
			// their entities may not exist yet.
			_charactersSpawned?.Invoke();
		}

		public void SpawnCharacter(IGameRoomPlayer player, AvatarConfigurationOverride configOverride, Action<PlayerEntity> callback)
		{ 
			// Wraps the caller's callback so the entity is placed at its spawn point first.
			_characterManager.SpawnCharacter(player, configOverride, entity =>
			{
				_OnCharacterSpawn(entity);
				callback?.Invoke(entity);
			});
		}

		public void LoadCharacter(IPlayerCharacter character, Action onReady)
		{
			_characterManager.LoadCharacter(character, onReady);
		}

		public void DestroyCharacters()
		{
			_characterManager.DestroyCharacters();
		}

		public void RegisterAvatarChangeCallback(CharacterChangeHandler callback)
		{
			_characterManager.OnAvatarChange += callback;
		}

		public void UnregisterAvatarChangeCallback(CharacterChangeHandler callback)
		{
			_characterManager.OnAvatarChange -= callback;
		}

		public void RegisterGadgetChangeCallback(CharacterChangeHandler callback)
		{
			_characterManager.OnGadgetChange += callback;
		}

		public void UnregisterGadgetChangeCallback(CharacterChangeHandler callback)
		{
			_characterManager.OnGadgetChange -= callback;
		}

		public void RegisterPlayerCharactersSpawnedCallback(Action callback)
		{
			_charactersSpawned += callback;
		}

		public void UnregisterPlayerCharactersSpawnedCallback(Action callback)
		{
			_charactersSpawned -= callback;
		}

		/// <summary>
		/// A List allows the same receiver twice; Unregister removes one entry.
		/// </summary>
		public void RegisterCharacterNotificationReceiver(ICharacterNotificationReceiver receiver)
		{
			_characterManager.characterNotificationReceivers.Add(receiver);
		}

		public void UnregisterCharacterNotificationReceiver(ICharacterNotificationReceiver receiver)
		{
			_characterManager.characterNotificationReceivers.Remove(receiver);
		}

		/// <summary>
		/// With no spawn point the entity stays where it was made. For a controlling hero, the
		/// heading is set to the facing from the spawn point.
		/// </summary>
		private void _OnCharacterSpawn(PlayerEntity playerEntity)
		{
			playerEntity.gameObject.AddComponent<EventsRelay>();

			SpawnPoint spawnPoint = GameManagers.Match.Mode.GetStartSpawnPoint(playerEntity);
			if (spawnPoint != null)
			{
				playerEntity.transform.SetPositionAndRotation(spawnPoint.transform.position, spawnPoint.transform.rotation);
				if (playerEntity.isController && playerEntity.character.RoomPlayer.Faction == PlayerFaction.HERO)
				{
					HeroController heroController = HeroController.Get(playerEntity.character);
					if (heroController)
					{
						heroController.Direction = heroController.transform.forward;
					}
				}
			}
		}

		private void _OnCharacterChange(IPlayerCharacter playerCharacter, CharacterDescription newDescription, CustomizationConfig cusCfg)
		{
			// Preview-only descriptions go no further; SetCharacterData fills in the customization
			// when it is null.
			if (!newDescription.previewOnly)
			{
				_characterManager.SetCharacterData(playerCharacter, newDescription, cusCfg);
			}
		}
	}
}
