using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TalviNix;
using TalviNix.Progression;

namespace TalviNix
{

	/// <summary>
	/// Keeps track of a set of party characters
	/// </summary>
	public class CharacterCollection : MonoBehaviour
	{
		/// <summary>
		/// Enumerates the list of characters
		/// </summary>
		[Serializable]
		public class Character
		{
			// Character name to locate it within this set
			public string name;

			/// <summary>
			/// The user who controls this character (null for AI)
			/// </summary>
			public IGameRoomPlayer RoomPlayer { get; set; }

			// The faction this character will play on
			public PlayerFaction faction;

			// The tweakable character description
			public CharacterDescription description;

			// The AI script level (not used for human users)
			public int aiLevel;

			// Any avatar config override
			public AvatarConfigurationOverride configOverride;

			// Optional parameter modifications applied to the avatar once it exists
			public PlayerParametersModifier paramsModifier;

			// Tell us when to spawn this character and the game object we'll use
			private bool _spawn;

			/// <summary>
			/// Informs the controller that this character should be joined and spawned
			/// </summary>
			public bool Spawn
			{
				// _AddJoinedCharacter clears this once the character is in the party, so a later
				// JoinCharacters does not request it again.
				get
				{
					return _spawn;
				}
				// Setting true builds the join request description only once and keeps that same
				// instance on later sets, because _OnPlayerJoin matches joins by reference to this
				// object. A non-zero aiLevel makes an AI entry that uses the collection name,
				// local id -1 and an empty PlayFab id. Zero uses the active user's moniker and
				// local id 0.
				set
				{
					// Reset flag
					_spawn = value;

					// Make sure we haven't requested this yet
					if (_spawn && _roomPlayerDescription == null)
						_roomPlayerDescription = new PlayerDescription
						{
							name = aiLevel != 0 ? name : GameManagers.Platform.Users.Moniker(),
							localId = aiLevel != 0 ? -1 : 0,
							aiLevel = aiLevel,
							playFabId = aiLevel != 0 ? string.Empty : GameManagers.PlayFab?.GetLocalPlayFabID()
						};
				}
			}

			// Will cause the avatar to spawn on it
			private SpawnPoint _spawnPoint;

			/// <summary>
			/// Gets the spawn point at which this character will spawn
			/// </summary>
			public SpawnPoint SpawnPoint
			{
				get { return _spawnPoint; }
				// The previous spawn point's player is cleared before RoomPlayer is put on the new
				// one, so two points never hold the same character. RoomPlayer may still be null
				// at this point; _AddJoinedCharacter assigns it again after the join.
				set
				{
					// Reset the current one if available
					if (_spawnPoint != null) _spawnPoint.Player = null;

					// Save the new one
					_spawnPoint = value;

					// If it's not null, assign the player to it
					if (_spawnPoint != null) _spawnPoint.Player = RoomPlayer;
				}
			}

			// Keeps a hold on our player 
			private PlayerDescription _roomPlayerDescription;

			/// <summary>
			/// The room player description that will be used so this party can participate in the game
			/// </summary>
			public PlayerDescription RoomPlayerDescription { get { return _roomPlayerDescription; } }

			// Will contain the player controller
			private PlayerEntity _playerEntity;

			/// <summary>
			///  Gets the player controller for this character
			/// </summary>
			public PlayerEntity PlayerEntity { get { return _playerEntity; } set { _playerEntity = value; } }
		}

		// The current characters
		public Character[] characters;

		/// <summary>
		/// The description of the custom bot
		/// </summary>
		public PlayerCustomizationConfig customizationConfig;

		// Contains all the joined characters
		private HashSet<Character> _joinedCharacters;

		// Keeps track of our room player requests
		private Dictionary<PlayerDescription, Character> _playerRequests;

		// Keeps track of determining when all characters are up and ready
		private bool _charactersReady;

		/// <summary>
		/// Determines whether the selected characters are ready for our game
		/// </summary>
		public bool CharactersReady { get { return _charactersReady; } }

		/// <summary>
		/// Initialized array list & delegates
		/// </summary>
		private void Start()
		{
			// Add a new delegate
			GameManagers.Room.OnPlayerJoin += _OnPlayerJoin;

			// Make sure we track our requests
			_joinedCharacters = new HashSet<Character>();
		}

		/// <summary>
		/// Returns the character identified by its name (from the collection). Can be null
		/// </summary>
		/// <returns>The character.</returns>
		/// <param name="name">Name.</param>
		public Character GetCharacter(string name)
		{
			// Returns the first match by name, so an entry that repeats an earlier name cannot be
			// reached. Returns null when nothing matches.
			return Array.Find(characters, (c) => { return c.name == name; });
		}

		/// <summary>
		/// Preloads all the avatars within this character collection
		/// </summary>
		public void PreloadAvatars()
		{
			// Preloads every entry in the collection, including ones that are never flagged to
			// spawn.
			for (int i = 0; i < characters.Length; ++i)
			{
				GameManagers.Characters.PreloadAvatar(characters[i].faction, characters[i].description.avatarId);
			}
		}

		/// <summary>
		/// Helper method to preload a given character based on the name (within the collection)
		/// </summary>
		/// <param name="name">Name.</param>
		public void PreloadAvatar(string name)
		{
			// Look for the character
			Character character = Array.Find(characters, (c) => { return c.name == name; });

			// Did we find it?
			if (character != null)
				// Preload the avatar
				GameManagers.Characters.PreloadAvatar(character.faction, character.description.avatarId);
		}

		/// <summary>
		/// Assigns a description to a character (by its name in the collection)
		/// </summary>
		/// <param name="characterName">Character name.</param>
		/// <param name="faction">Faction.</param>
		/// <param name="desc">Description.</param>
		public void SetCharacterDescription(string characterName, PlayerFaction faction, CharacterDescription desc)
		{
			// Look for the character
			Character character = Array.Find(characters, (c) => { return c.name == characterName; });

			// Did we find it?
			if (character != null)
			{
				// Assign the faction & description
				character.faction = faction;
				// The description is read only when _JoinCharacters sends the join request, so a
				// change made after the player has joined does not reach the room.
				character.description = desc;
			}
		}

		/// <summary>
		/// Requests that a character be involved into the party & spawned using the spawn point
		/// </summary>
		/// <param name="characterName">Name of character in collection.</param>
		/// <param name="spawnPoint">Spawn point.</param>
		public void UseCharacter(string characterName, SpawnPoint spawnPoint)
		{
			// Look for the character
			Character character = Array.Find(characters, (c) => { return c.name == characterName; });

			// Did we find it?
			if (character != null)
			{
				// Clear state flag
				_charactersReady = false;

				// Reset from any previous spawn
				character.Spawn = true;

				// Assign the spawn point
				character.SpawnPoint = spawnPoint;
			}
		}

		/// <summary>
		/// Returns the room player for a given character (based on name)
		/// </summary>
		/// <param name="characterName">Character name.</param>
		public IGameRoomPlayer GetPlayer(string characterName)
		{
			// Look for the character
			Character character = Array.Find(characters, (c) => { return c.name == characterName; });

			// Did we find it?
			if (character != null)
				// Return the player who controls this character
				return character.RoomPlayer;

			// Return invalid id otherwise
			return null;
		}

		/// <summary>
		/// Gets the player entity for a given character (based on name)
		/// </summary>
		/// <returns>The player entity.</returns>
		/// <param name="characterName">Character name.</param>
		public PlayerEntity GetPlayerEntity(string characterName)
		{
			// Look for the character
			Character character = Array.Find(characters, (c) => { return c.name == characterName; });

			// Did we find it?
			if (character != null)
				// Return the player entity
				return character.PlayerEntity;

			// Return invalid id otherwise
			return null;
		}

		/// <summary>
		/// Spawns the characters into the game
		/// </summary>
		/// <param name="forceRespawn">If set to <c>true</c> we'll respawn all characters</param>
		/// <param name="removeUnused">If set to <c>true</c> all unused characters will be removed</param>
		/// <param name="spawnAvatars">If set to <c>true</c> the respective player controllers will be spawned</param>
		public void JoinCharacters(bool forceRespawn, bool removeUnused, bool spawnAvatars = true)
		{
			// Start the game join process
			StartCoroutine(_JoinCharacters(forceRespawn, removeUnused, spawnAvatars));
		}

		/// <summary>
		/// Spawns the characters into the world
		/// </summary>
		public void SpawnCharacters()
		{
			// For each joined character
			foreach (Character character in _joinedCharacters)
			{
				// Spawn them into the world. Make sure to save the entity since we'll need it
				GameManagers.Characters.SpawnCharacter(character.RoomPlayer, character.configOverride, (entity) =>
				{
					{ character.PlayerEntity = entity; }
				});
			}
		}

		/// <summary>
		/// Spawns the players into the game & manages lifecycle
		/// </summary>
		/// <param name="forceRespawn">If set to <c>true</c> we'll respawn all characters</param>
		/// <param name="removeUnused">If set to <c>true</c> all unused characters will be removed</param>
		/// <param name="spawnAvatars">If set to <c>true</c> the respective player controllers will be spawned</param>
		private IEnumerator _JoinCharacters(bool forceRespawn, bool removeUnused, bool spawnAvatars)
		{
			// Clear it for now
			_charactersReady = false;

			// Keep track of spawning logic
			_spawnCharacterAvatars = spawnAvatars;

			// Return any stale request
			if ((removeUnused || forceRespawn) && _joinedCharacters != null && _joinedCharacters.Count > 0)
				foreach (Character character in _joinedCharacters)
					if (character.RoomPlayer != null && (!character.Spawn || forceRespawn))
					{
						// Characters no longer flagged to spawn leave the room here, or every
						// joined character when forceRespawn is set. Their player is cleared so
						// the loop below requests a fresh join for those still flagged.
						GameManagers.Room.PlayerLeave(character.RoomPlayer);
						character.RoomPlayer = null;
					}

			// Clear list of players to go on
			_joinedCharacters.Clear();

			// Do it at the end of the frame
			yield return null;

			// For each character
			for (int i = 0; i < characters.Length; ++i)
			{
				// Get character data
				Character character = characters[i];

				// Do we need to spawn it?
				if (character.Spawn)
				{
					// Make sure we have a room player requested
					if (character.RoomPlayer == null)
					{
						// Load up the customization config if set
						CustomizationConfig config = null;

						// get the custom config
						if (customizationConfig)
							config = customizationConfig.GetCustomizationConfig(character.name);

						// Request a player to join based on our description
						GameManagers.Room.PlayerJoin(character.RoomPlayerDescription, character.faction, -1, character.description, config);
					}
					else
					{
						// Add it to the list of characters
						_AddJoinedCharacter(character);

						// Reset the player to the spawn point (for editor iterations)
						if (character.PlayerEntity)
							character.PlayerEntity.AvatarState.ResetControllerToSpawnPoint();
					}
				}
			}

			// Don't spawn avatars
			if (!spawnAvatars)
			{
				// Mark state
				_charactersReady = true;

				// Done!
				yield break;
			}

			// Wait for all avatars to exist
			do
			{
				// Assume they all exist until we find one is missing
				_charactersReady = true;

				// Check all joined characters
				foreach (Character character in _joinedCharacters)
				{
					// We're not yet ready
					if (character.PlayerEntity == null || character.PlayerEntity.AvatarState == null ||
						character.PlayerEntity.AvatarState.avatar == null)
					{
						// Set flag to stop looking
						_charactersReady = false;

						// Leave
						break;
					}

					// Check if we have a parameter modifier to be applied to this avatar character
					if (character.paramsModifier != null)
						// Apply effects
						character.paramsModifier.Apply(character.PlayerEntity.AvatarState);
				}

				// Change it for this frame or the next one
				yield return null;
			}
			while (!_charactersReady);
		}

		// Add it to the game party
		private void _AddJoinedCharacter(Character character)
		{
			// Make sure there is a valid room player to join
			if (character.SpawnPoint != null)
				// Assign the room player to the spawn point
				character.SpawnPoint.Player = character.RoomPlayer;

			// Now add it to our list of joined players
			_joinedCharacters.Add(character);

			// Don't spawn this character again
			character.Spawn = false;
		}

		// If true, this will spawn the avatar to go along the player. This will ALWAYS be true unless requested by the system
		private bool _spawnCharacterAvatars;

		// This listens to onplayer join events on the game room
		private void _OnPlayerJoin(PlayerDescription desc, IGameRoomPlayer player)
		{
			// Find our player within the requests
			Character character = Array.Find(characters, (c) => { return c.RoomPlayerDescription == desc; });

			// Did we find it within the requests?
			if (character != null)
			{
				// Save the room player within the request
				character.RoomPlayer = player;

				// Include it on the list of characters that are ready to go
				_AddJoinedCharacter(character);

				// Do we need to spawn the avatar as well?
				if (_spawnCharacterAvatars)
					// Request that the avatar be spawned
					GameManagers.Characters.SpawnCharacter(player, character.configOverride, (entity) =>
					{
						{ character.PlayerEntity = entity; }
					});
			}
		}
	}
}
