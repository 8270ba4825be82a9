/*
 * Keeps one Character record per room player, binds it to the packed avatar assets for its faction
 * and avatar id, loads those assets and then spawns controller and entity objects for it.
 * AddCharacter fills a map and a list that the other methods read, and _InitAvatar looks up
 * assets, parameters and lobby configuration by avatar id. Avatar and gadget changes are computed
 * by the sibling CharacterSetup and sent out through OnCharacterChange; a listener applies them
 * with SetCharacterData, which raises OnAvatarChange or OnGadgetChange. Match state changes drive
 * preloading on LOAD and RESYNC_LOAD and clearing on SETUP and RESET. Awake creates the
 * collections, so it must run before any other call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TalviNix.Progression;
using TalviNix.Assets;

namespace TalviNix
{
	public class CharacterManager : MonoBehaviour
	{
		/// <summary>
		/// bossAssets and heroAssets are searched by avatarType against a description's avatar id;
		/// the first match wins, and no match gives null.
		/// </summary>
		[Header("Packed assets")]
		public PackedAvatarAssets[] bossAssets;
		public PackedAvatarAssets[] heroAssets;
		/// <summary>
		/// Holds the PlayerControllerConfiguration with per-faction prefabs and manifests; it is
		/// loaded on match load, and a load waits for it before spawning.
		/// </summary>
		public PackedAsset controllers;
		/// <summary>
		/// Reset to false on SETUP and RESET; spawning reads it before registering the controller
		/// manifests.
		/// </summary>
		private bool _controllerManifestRegistered;
		/// <summary>
		/// Raised with a proposed description that is not applied here; the listener decides
		/// whether to call SetCharacterData, and the customization argument may be null.
		/// </summary>
		public System.Action<IPlayerCharacter, CharacterDescription, CustomizationConfig> OnCharacterChange;

		/// <summary>
		/// Created in Awake rather than by Unity serialization; receivers are notified of entity
		/// creation and removal in list order.
		/// </summary>
		[NonSerialized]
		public List<ICharacterNotificationReceiver> characterNotificationReceivers;

		/// <summary>
		/// The map and the list hold the same Character objects: the map serves lookups by player,
		/// and the list keeps add order for spawning and preloading. Add and remove update both.
		/// </summary>
		protected Dictionary<IGameRoomPlayer, Character> _characterMap;
		protected List<Character> _characterList;

		IMatchManager _matchManager;
		private CharacterSetup _characterSetup;

		Dictionary<PlayerFaction, HashSet<int>> _preloadAvatars;
		/// <summary>
		/// Assets flagged for preload; created lazily, then emptied and unloaded by
		/// _ResetPreloadedAssets.
		/// </summary>
		HashSet<PackedAvatarAssets> _preloadedAssets;
		IThirdPersonViewMode _thirdPersonMode;

		public CharacterDescription CreateDescription(PlayerFaction faction, int aiLevel = 0)
		{
			return _characterSetup.CreateCharacter(faction, aiLevel);
		}

		public PlayableCharacterDescription[] GetAllPlayableCharacters(PlayerFaction faction, int aiLevel, Predicate<PlayableCharacterDescription> extraPredicate = null)
		{
			return _characterSetup.GetAllPlayableCharacters(faction, aiLevel, extraPredicate);
		}

		/// <summary>
		/// A new player gets a random description for its faction and AI level if none is given,
		/// and a default config (bots) or its saved progression config if no customization is
		/// given. An existing player only has non-null arguments replaced, and _InitAvatar is not
		/// rerun, so its bound assets stay as they were.
		/// </summary>
		public IPlayerCharacter AddCharacter(IGameRoomPlayer player, CharacterDescription description, CustomizationConfig customization)
		{
			Character character;

			if (!_characterMap.TryGetValue(player, out character))
			{
				CharacterDescription desc = description;
				if (desc == null)
				{
					desc = _characterSetup.CreateCharacter(player.Faction, player.Description.aiLevel);
				}

				CustomizationConfig custom = customization;
				if (custom == null)
				{
					custom = player.IsBot() ? new CustomizationConfig() : ProgressionManager.GetCurrentConfig(player.Faction, desc.avatarId);
				}

				character = new Character()
				{
					player = player,
					description = desc,
					customization = custom,
				};

				_characterMap.Add(player, character);
				_characterList.Add(character);

				// Runs after the description is set, because the asset lookup uses its avatarId.
				_InitAvatar(character);
			}
			else
			{
				if (description != null)
				{
					character.description = description;
				}
				if (customization != null)
				{
					character.customization = customization;
				}
			}

			return character;
		}

		/// <summary>
		/// Unknown players are ignored. The player's spawned entity is notified, destroyed and
		/// dropped; an exception there is logged, so the map and list entries are still removed.
		/// </summary>
		public void RemoveCharacter(IGameRoomPlayer player)
		{
			if (!_characterMap.ContainsKey(player))
			{
				return;
			}

			try
			{
				int entityIdx = _playerEntities.FindIndex(pe => pe.character.RoomPlayer == player);
				if (entityIdx != -1)
				{
					PlayerEntity entity = _playerEntities[entityIdx];
					_OnPlayerEntityRemoved(entity);
					Entity.DestroyEntityObject(entity.gameObject);
					_playerEntities.RemoveAt(entityIdx);
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}

			_characterMap.Remove(player);
			_characterList.RemoveAll((d) => d.player == player);
		}

		public IPlayerCharacter GetPlayerCharacter(IGameRoomPlayer player)
		{
			Character result = null;
			if (_characterMap.TryGetValue(player, out result))
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Only flags the asset for loading at the next match load; a faction other than BOSS or
		/// HERO, or an unknown id, does nothing.
		/// </summary>
		public void PreloadAvatar(PlayerFaction faction, int avatarId)
		{
			PackedAvatarAssets avatar = null;
			switch (faction)
			{
				case PlayerFaction.BOSS:
					avatar = Array.Find(bossAssets, a => a.avatarType == avatarId);
					break;
				case PlayerFaction.HERO:
					avatar = Array.Find(heroAssets, a => a.avatarType == avatarId);
					break;
			}

			if (avatar != null)
			{
				_PreloadAssets(avatar);
			}
		}

		/// <summary>
		/// Players with no faction or no registered character are ignored. The provider receives
		/// the new faction and avatar to choose a customization; with no provider the customization
		/// is null, and SetCharacterData then uses the progression config.
		/// </summary>
		public void ChangeAvatar(IGameRoomPlayer player, bool forward,
								 Func<FactionAvatar, CustomizationConfig> CustomizationPrivider = null)
		{
			if (player.Faction == PlayerFaction.NONE) return;

			Character character = null;
			if (_characterMap.TryGetValue(player, out character))
			{
				CharacterDescription newDesc = _characterSetup.ChangeAvatar(player, character.description, forward);

				CustomizationConfig cusCfg = null;
				cusCfg = CustomizationPrivider?.Invoke(new FactionAvatar { faction = player.Faction, avatarId = newDesc.avatarId });

				OnCharacterChange?.Invoke(character, newDesc, cusCfg);
			}
		}

		public void ChangeGadget(IGameRoomPlayer player, bool forward)
		{
			Character character = null;
			if (_characterMap.TryGetValue(player, out character))
			{
				CharacterDescription newDesc = _characterSetup.ChangeGadget(player, character.description, forward);
				OnCharacterChange?.Invoke(character, newDesc, null);
			}
		}

		/// <summary>
		/// An avatar change takes priority: avatar, gadget and ability flags are copied into the
		/// existing description object, assets are rebound and OnAvatarChange fires. Otherwise only
		/// a differing gadget is copied and OnGadgetChange fires. Example: stored avatar 3 gadget
		/// 5, new avatar 3 gadget 7, gives the gadget branch; equal ids change nothing,
		/// customization included.
		/// </summary>
		public void SetCharacterData(IPlayerCharacter character, CharacterDescription desc, CustomizationConfig customization)
		{
			Character realCharacter = character as Character;
			if (realCharacter.description.avatarId != desc.avatarId)
			{
				realCharacter.description.avatarId = desc.avatarId;
				realCharacter.description.gadgetId = desc.gadgetId;
				realCharacter.description.abilityFlags = desc.abilityFlags;

				if (customization == null)
				{
					customization = ProgressionManager.GetCurrentConfig(realCharacter.RoomPlayer.Faction, desc.avatarId);
				}
				realCharacter.customization = customization;

				_InitAvatar(realCharacter);

				OnAvatarChange?.Invoke(realCharacter);
			}
			else if (realCharacter.description.gadgetId != desc.gadgetId)
			{
				realCharacter.description.gadgetId = desc.gadgetId;

				OnGadgetChange?.Invoke(realCharacter);
			}
		}

		public event CharacterChangeHandler OnAvatarChange;
		public event CharacterChangeHandler OnGadgetChange;

		/// <summary>
		/// Entities spawned by this manager; removal and DestroyCharacters work from it, while
		/// SETUP and RESET clear it without destroying objects.
		/// </summary>
		private List<PlayerEntity> _playerEntities = new List<PlayerEntity>();

		public void SpawnCharacters(Action<PlayerEntity> spawnCallback = null)
		{
			for (int i = 0; i < _characterList.Count; ++i)
			{
				// Late joiners are skipped here and spawned one at a time through SpawnCharacter.
				if(_characterList[i].RoomPlayer.IsLateJoiner) continue;
					
				_SpawnCharacter(_characterList[i], null, spawnCallback);
			}
		}

		public void SpawnCharacter(IGameRoomPlayer player, AvatarConfigurationOverride configOverride, Action<PlayerEntity> callback)
		{
			IPlayerCharacter character = GetPlayerCharacter(player);
			if (character != null)
			{
				_SpawnCharacter(character as Character, configOverride, callback);
			}
		}

		/// <summary>
		/// Each entity is notified and destroyed; a failure is logged so the rest are still
		/// destroyed. Characters stay registered for a later spawn.
		/// </summary>
		public void DestroyCharacters()
		{
			for (int i = 0; i < _playerEntities.Count; ++i)
			{
				try
				{
					_OnPlayerEntityRemoved(_playerEntities[i]);
					Entity.DestroyEntityObject(_playerEntities[i].gameObject);
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			}

			_playerEntities.Clear();
		}

		protected virtual void Awake()
		{
			_characterMap = new Dictionary<IGameRoomPlayer, Character>();
			_characterList = new List<Character>();
			_characterSetup = GetComponent<CharacterSetup>();
			_matchManager = GetComponent<IMatchManager>();
			characterNotificationReceivers = new List<ICharacterNotificationReceiver>();
		}

		private void Start()
		{
			_matchManager.OnStateChanged += _OnMatchStateChange;
			// Null when the mode does not implement IThirdPersonViewMode, which keeps first-person
			// controller prefabs.
			_thirdPersonMode = GameManagers.Match.Mode as IThirdPersonViewMode;
		}

		private void OnDestroy()
		{
			_ResetPreloadedAssets();
		}

		private void _OnMatchStateChange(MatchManager.State state)
		{
			switch (state)
			{
				case MatchManager.State.SETUP:
				case MatchManager.State.RESET:
					_playerEntities.Clear();

					// RESET also unloads preloaded assets; SETUP keeps them for the next load.
					if (state == MatchManager.State.RESET)
					{
						_ResetPreloadedAssets();
					}

					_controllerManifestRegistered = false;
					break;
				
				case MatchManager.State.LOAD:
				case MatchManager.State.RESYNC_LOAD:
					_OnMatchLoad();
					break;
			}
		}

		/// <summary>
		/// The HashSet makes repeat calls harmless: the Preload flag is set once per asset.
		/// </summary>
		protected void _PreloadAssets(PackedAvatarAssets assets)
		{
			if (_preloadedAssets == null)
			{
				_preloadedAssets = new HashSet<PackedAvatarAssets>();
			}

			if (!_preloadedAssets.Contains(assets))
			{
				assets.Preload = true;
				_preloadedAssets.Add(assets);
			}
		}

		protected void _ResetPreloadedAssets()
		{
			if (_preloadedAssets == null)
			{
				return;
			}

			foreach (PackedAvatarAssets assets in _preloadedAssets)
			{
				assets.Preload = false;
				assets.Unload();
			}

			_preloadedAssets.Clear();
		}

		/// <summary>
		/// Every registered character's assets are flagged, then each flagged entry is loaded,
		/// including avatars added by PreloadAvatar; the controllers are loaded last.
		/// </summary>
		protected virtual void _OnMatchLoad()
		{
			for (int i = 0; i < _characterList.Count; ++i)
			{
				_PreloadAssets(_characterList[i].assets);
			}

			if (_preloadedAssets != null)
			{
				foreach (PackedAvatarAssets assets in _preloadedAssets)
				{
					if (assets.Preload)
					{
						assets.Load(_OnAvatarConfigLoaded, typeof(AvatarConfiguration));
					}
				}
			}

			controllers.Load(_OnControllersLoaded, typeof(PlayerControllerConfiguration));
		}

		private void _OnAvatarConfigLoaded(UnityEngine.Object assetObject)
		{

		}

		private void _OnControllersLoaded(UnityEngine.Object assetObject)
		{

		}

		/// <summary>
		/// A loaded character gets its callback at once; otherwise a coroutine on this component
		/// waits for the assets.
		/// </summary>
		public void LoadCharacter(IPlayerCharacter character, Action onReady)
		{
			if (character.IsLoaded)
			{
				if (onReady != null) onReady();
				return;
			}

			StartCoroutine(_AssetsLoadedCheck(character as Character, onReady));
		}

		private void _SpawnCharacter(Character character, AvatarConfigurationOverride configOverride, Action<PlayerEntity> spawnCallback)
		{
			GameObject controllerInstance = null;
			GameObject entityInstance = null;
			IGameRoomPlayer player = character.player;

			if (player.Faction == PlayerFaction.NONE)
			{
				Debug.LogErrorFormat("[CharacterManager] The player {0} does not have a faction!", player.Description.name);
				return;
			}

			// Runs immediately or after loading finishes; it captures configOverride and the
			// callback.
			Action SpawnAction = () =>
			{
				Debug.Log("Char loaded in " + GameManagers.Match.GetStateServer());
				if (GameManagers.Match.GetStateServer() == MatchManager.State.INIT && GameManagers.Match.GetStateServer() == MatchManager.State.VOTE && GameManagers.Match.GetStateServer() == MatchManager.State.PLAY)
				{
					Debug.LogError("Char to be loaded outside play phases!!!");
					return;
				}

				Debug.LogWarningFormat("CharacterManager: Character for player {0} id {1} has loaded assets", player.Faction,
					player.Description.localId);
				PlayerControllerConfiguration config = controllers.Get<PlayerControllerConfiguration>();

				// If no prefab set exists for the faction, nothing is spawned.
				PlayerControllerConfiguration.Prefabs prefabs = config.players.Find(p => p.faction == player.Faction);
				if (prefabs == null) return;
					
				if (!_controllerManifestRegistered)
				{
					config.manifests.RegisterAll();
				}

				// gameConfig is stored even when null, before the error return below.
				AvatarConfiguration avatarCfg = character.assets.Get<AvatarConfiguration>();
				if (avatarCfg != null)
				{
					avatarCfg.manifests.RegisterAll();
				}
				character.gameConfig = avatarCfg;

				if (avatarCfg == null)
				{
					Debug.LogErrorFormat("CharacterManager: character has invalid avatar config: {0} id {1}", player.Faction,
						player.Description.localId);
					return;
				}

				character.configOverride = configOverride;

				// Controllers are only made for players local to this room instance; remote
				// players get an entity only. A nonzero aiLevel gets an AI controller plus an
				// agent, with an override agent prefab preferred over the per-level one.
				if (GameManagers.Room.IsLocal(player))
				{
					if (player.Description.aiLevel != 0)
					{
						controllerInstance = Instantiate(prefabs.aiControllerPrefab);
						if (configOverride && configOverride.aiAgent)
						{
							_SpawnCustomAIAgent(character, controllerInstance, configOverride.aiAgent);
						}
						else
						{
							_SpawnAIAgent(character, controllerInstance, avatarCfg, player.Description.aiLevel);
						}
					}
					else
					{
						// Prefab choice order: override controller, then third-person when that
						// view is in use, then the default.
						var controllerPrefab = prefabs.controllerPrefab;
						if (_thirdPersonMode != null && _thirdPersonMode.IsUsingThirdPersonView())
						{
							controllerPrefab = prefabs.thirdPersonControllerPrefab;
						}

						if (configOverride && configOverride.controller)
						{
							controllerPrefab = configOverride.controller;
						}

						controllerInstance = Instantiate(controllerPrefab);
					}
				}

				if (controllerInstance)
				{
					controllerInstance.SendMessage("SetCharacter", character, SendMessageOptions.DontRequireReceiver);
				}

				entityInstance = Instantiate(prefabs.entityPrefab);
				var entity = entityInstance.GetComponent<PlayerEntity>();

				if (entity == null)
				{
					Debug.LogErrorFormat("CharacterManager: Invalid player entity prefab! ({0})", prefabs.entityPrefab.name);
					return;
				}

				if (entityInstance)
				{
					entityInstance.SendMessage("SetCharacter", character, SendMessageOptions.DontRequireReceiver);
				}

				// Order: tracked first, then the caller's callback, then the notification
				// receivers.
				_playerEntities.Add(entity);

				if (spawnCallback != null)
				{
					spawnCallback(entity);
				}

				_OnPlayerEntityCreated(entity);
			};

			if (character.IsLoaded)
			{
				SpawnAction();
			}
			else
			{
				LoadCharacter(character, SpawnAction);
			}
		}

		private void _SpawnCustomAIAgent(Character character, GameObject controllerObject, GameObject customAgentPrefab = null)
		{
			var agentInstance = Instantiate(customAgentPrefab, controllerObject.transform);
			agentInstance.GetComponent<AIAgent>().Owner = controllerObject;
			agentInstance.SendMessage("SetCharacter", character, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// aiLevel picks a prefab one below it: level 1 gives prefabs[0], level 3 gives prefabs[2].
		/// A missing config, agent list or prefab entry gives no agent.
		/// </summary>
		private void _SpawnAIAgent(Character character, GameObject controllerObject, AvatarConfiguration config, int aiLevel)
		{
			if (config && config.aiAgents != null)
			{
				var agentPrefab = config.aiAgents.prefabs[aiLevel - 1];
				if (agentPrefab)
				{
					var agentInstance = Instantiate(agentPrefab, controllerObject.transform);
					agentInstance.GetComponent<AIAgent>().Owner = controllerObject;
					agentInstance.SendMessage("SetCharacter", character, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		/// <summary>
		/// Any faction other than BOSS uses the hero tables.
		/// </summary>
		private void _InitAvatar(Character character)
		{
			if (character.player.Faction == PlayerFaction.BOSS)
			{
				character.assets = Array.Find(bossAssets, a => a.avatarType == character.description.avatarId);
				character.parameters = GameManagers.Avatars.GetParameters(PlayerFaction.BOSS, character.description.avatarId);
				character.lobbyConfig = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.BOSS, character.description.avatarId);
			}
			else
			{
				character.assets = Array.Find(heroAssets, a => a.avatarType == character.description.avatarId);
				character.parameters = GameManagers.Avatars.GetParameters(PlayerFaction.HERO, character.description.avatarId);
				character.lobbyConfig = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.HERO, character.description.avatarId);
			}
		}

		/// <summary>
		/// Flags the assets for preload and starts their load, then waits frame by frame for the
		/// controllers and then the avatar assets before calling back.
		/// </summary>
		private System.Collections.IEnumerator _AssetsLoadedCheck(Character character, Action characterLoadedAction)
		{
			if (character.IsLoaded)
			{
				if (characterLoadedAction != null) characterLoadedAction();
				yield break;
			}

			_PreloadAssets(character.assets);
			character.assets.Load(null, typeof(AvatarConfiguration));

			yield return new WaitUntil(() => 
			{ 
				return controllers.IsLoaded;
			});

			yield return new WaitUntil(() =>
			{
				return character.IsLoaded;
			});

			if (characterLoadedAction != null) characterLoadedAction();
		}

		private void _OnPlayerEntityCreated(PlayerEntity entity)
		{
			for(int i = 0; i < characterNotificationReceivers.Count; i ++)
			{
				characterNotificationReceivers[i].PlayerEntityCreated(entity);
			}
		}

		private void _OnPlayerEntityRemoved(PlayerEntity entity)
		{
			// The entity leaves the PlayerEntity cache before receivers hear of the removal.
			PlayerEntity.RemoveFromCache(entity);
			
			for(int i = 0; i < characterNotificationReceivers.Count; i ++)
			{
				characterNotificationReceivers[i].PlayerEntityRemoved(entity);
			}
		}

		/// <summary>
		/// Mutable record written by the manager and exposed read-only through IPlayerCharacter.
		/// </summary>
		protected class Character : IPlayerCharacter
		{
			public IGameRoomPlayer player;
			public CharacterDescription description;
			public PackedAvatarAssets assets;
			public PlayerParameters parameters;
			public AvatarLobbyConfiguration lobbyConfig;
			public AvatarConfiguration gameConfig;
			public CustomizationConfig customization;
			public AvatarConfigurationOverride configOverride;

			//IPlayerCharacter
			public IGameRoomPlayer RoomPlayer
			{
				get
				{
					return player;
				}
			}

			public CharacterDescription Description
			{
				get
				{
					return description;
				}
			}

			/// <summary>
			/// Queries the avatar parameters on each call instead of returning the parameters
			/// field.
			/// </summary>
			public PlayerParameters Parameters
			{
				get
				{
					if (player.Faction == PlayerFaction.BOSS)
					{
						return GameManagers.Avatars.GetParameters(PlayerFaction.BOSS, description.avatarId);
					}

					return GameManagers.Avatars.GetParameters(PlayerFaction.HERO, description.avatarId);
				}
			}

			public AvatarLobbyConfiguration LobbyConfiguration
			{
				get
				{
					return lobbyConfig;
				}
			}

			public AvatarConfiguration GameConfiguration
			{
				get
				{
					return gameConfig;
				}
			}

			public AvatarConfigurationOverride ConfigurationOverride
			{
				get
				{
					return configOverride;
				}
			}

			public CustomizationConfig Customization
			{
				get 
				{
					return customization;
				}
			}

			/// <summary>
			/// Reports the bound asset pack's loaded state.
			/// </summary>
			public bool IsLoaded
			{
				get
				{
					return assets.IsLoaded;
				}
			}
		}
	}
}
