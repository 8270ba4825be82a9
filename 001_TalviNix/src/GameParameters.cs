/*
 * Central game configuration asset holding match settings, AI levels and arrays of player, weapon,
 * gadget, minion, hazard and modifier parameter objects. Getters look items up by index, name or
 * id. For weapons, gadgets, players and other items, they return the item's shallow copy when one
 * exists, so modified values are read instead of the asset's own. The configuration round-trips as
 * a JSON container of keyed chunks. One deserializer builds a new object from the container, and
 * the other pastes the values into an existing object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using TalviNix.CustomParameters;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "GameParameters", menuName = "TalviNix/Config/Game/GameParameters")]
	public class GameParameters : ScriptableObject, IModifiableContainer
	{
		[Header("Game")]
		public int maxPlayers = 7;
		public float countdownTimer = 10;
		public float respawnWaitTime = 2;

		[Header("AI")]
		[BoolModifiableParam("Autobots", false)]
		public bool autobots = true;
		[IntModifiableParam("BossAiLevel", 1, 3, 1, false)]
		public int bossAiLevel = 3;
		[IntModifiableParam("HeroAiLevel", 1, 3, 1, false)]
		public int heroAiLevel = 3;

        [Header("Votes")]
        public float voteTimer = 10.0f;
        public float voteStartTimer = 1.0f;
        public float voteResultsTimer = 2.0f;

        [Header("Hero General")]
		[IntModifiableParam("HeroLivesCount", 0, 50, 1, true)]
		public int heroLifePoolCount = 10;
		public float heroRespawnInvincibilityTime = 4;

		public bool testSession;
		public int testMapId;
		public bool allowCustomParameters;

		[Header("Players")]
		public BossParameters[] bosses;
		public HeroParameters[] heroes;

		[Header("Weapons")]
		public BossWeaponParams[] bossWeapons;
		public HeroWeaponParams[] heroWeapons;

		[Header("Gadgets")]
		public GadgetParams[] heroGadgets;
		public GadgetParams[] bossGadgets;

		[Header("Other Items")]
		public ItemParameters[] otherItems;

		[Header("Actors")]
		public MinionParameters[] minions;

		[Header("Minion Attack")]
		public MinionAttackParameters[] minionAttacks;

		[Header("Minion motion")]
		public MinionMotionParameters[] minionMotion;

		[Header("Environment")]
		public HazardParameters[] hazards;

		[Header("Modifiers")]
		public ModifierParameters[] modifiers;

		[Header("Gameplay Events")]
		public GameplayEventsParams gameplayEvents;

        public string ContainerName
        {
            get { return "Game"; }
        }

        /// <summary>
        /// Searches the faction's array by avatarType and returns the first match, as its shallow
        /// copy if one exists. Any faction other than HERO or BOSS, or no match, returns null.
        /// </summary>
        public PlayerParameters GetPlayerParameters(PlayerFaction faction, int avatarId)
        {
            if (faction == PlayerFaction.HERO)
            {
                for (int i = 0; i < heroes.Length; i++)
                {
                    if (heroes[i].avatarType == avatarId)
                        return heroes[i].GetShallowCopy() as PlayerParameters ?? heroes[i];
                }
            }
            else if (faction == PlayerFaction.BOSS)
            {
                for (int i = 0; i < bosses.Length; i++)
                {
                    if (bosses[i].avatarType == avatarId)
                        return bosses[i].GetShallowCopy() as PlayerParameters ?? bosses[i];
                }
            }

            return null;
        }

		/// <summary>
		/// Reads from this object's shallow copy when one exists, so modified AI levels apply.
		/// Factions other than BOSS and HERO give 0.
		/// </summary>
		public int GetBotsLevel(PlayerFaction faction)
		{
			switch (faction)
			{
				case PlayerFaction.BOSS:
					return (GetShallowCopy() as GameParameters ?? this).bossAiLevel;
				case PlayerFaction.HERO:
					return (GetShallowCopy() as GameParameters ?? this).heroAiLevel;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Uses the same copy-first read as GetBotsLevel.
		/// </summary>
		public bool AutobotsEnabled()
		{
			return (GetShallowCopy() as GameParameters ?? this).autobots;
		}

		/// <summary>
		/// An index outside bossWeapons throws IndexOutOfRangeException. The returned object is the
		/// weapon's shallow copy when one exists.
		/// </summary>
		public BossWeaponParams GetBossWeapon(int index)
		{
			return bossWeapons[index].GetShallowCopy() as BossWeaponParams ?? bossWeapons[index];
		}

		public BossWeaponParams GetBossWeapon(string name)
		{
			// Case-insensitive substring match, first hit wins; "axe" would match "Battleaxe". No
			// match returns null.
			int index = Array.FindIndex(bossWeapons, b => b.name.ToLower().Contains(name.ToLower()));
			if (index != -1)
			{
				return GetBossWeapon(index);
			}
			return null;
		}

		/// <summary>
		/// Unlike the one-argument overload, this needs an exact, case-sensitive name. index is set
		/// to the array position, or to -1 with a null result.
		/// </summary>
		public BossWeaponParams GetBossWeapon(string name, out int index)
		{
			index = Array.FindIndex(bossWeapons, item => item.name == name);
			if (index != -1)
			{
				return GetBossWeapon(index);
			}

			return null;
		}

		public HeroWeaponParams GetHeroWeapon(int index)
		{
			return heroWeapons[index].GetShallowCopy() as HeroWeaponParams ?? heroWeapons[index];
		}

		/// <summary>
		/// Applies the same case-insensitive substring rule as GetBossWeapon(string) to
		/// heroWeapons.
		/// </summary>
		public HeroWeaponParams GetHeroWeapon(string name)
		{
			int index = Array.FindIndex(heroWeapons, b => b.name.ToLower().Contains(name.ToLower()));
			if (index != -1)
			{
				return GetHeroWeapon(index);
			}
			return null;
		}

		public HeroWeaponParams GetHeroWeapon(string name, out int index)
		{
			index = Array.FindIndex(heroWeapons, item => item.name == name);
			if (index != -1)
			{
				return GetHeroWeapon(index);
			}

			return null;
		}

		public GadgetParams GetHeroGadget(string name)
		{
			int index = Array.FindIndex(heroGadgets, b => b.name.ToLower().Contains(name.ToLower()));
			if (index != -1)
			{
				return heroGadgets[index].GetShallowCopy() as GadgetParams ?? heroGadgets[index];
			}
			return null;
		}

		/// <summary>
		/// Matches the gadget's id field exactly and takes the first hit; returns null when none
		/// matches.
		/// </summary>
		public GadgetParams GetHeroGadget(int id)
		{
			int index = Array.FindIndex(heroGadgets, g => g.id == id);
			if (index != -1)
			{
				return heroGadgets[index].GetShallowCopy() as GadgetParams ?? heroGadgets[index];
			}
			return null;
		}

		public GadgetParams GetBossGadget(string name)
		{
			int index = Array.FindIndex(bossGadgets, b => b.name.ToLower().Contains(name.ToLower()));
			if (index != -1)
			{
				return bossGadgets[index].GetShallowCopy() as GadgetParams ?? bossGadgets[index];
			}
			return null;
		}

		public GadgetParams GetBossGadget(int id)
		{
			int index = Array.FindIndex(bossGadgets, g => g.id == id);
			if (index != -1)
			{
				return bossGadgets[index].GetShallowCopy() as GadgetParams ?? bossGadgets[index];
			}
			return null;
		}

		public ItemParameters GetOtherItemParameters(string name)
		{
			int index = Array.FindIndex(otherItems, b => b.name.ToLower().Contains(name.ToLower()));
			if (index != -1)
			{
				return otherItems[index].GetShallowCopy() as ItemParameters ?? otherItems[index];
			}
			return null;
		}

		/// <summary>
		/// Uses an exact name match and returns the array entry itself; no shallow copy is
		/// consulted, unlike the weapon and gadget getters. The attack, motion, hazard and modifier
		/// getters below work the same way.
		/// </summary>
		public MinionParameters GetMinion(string name)
		{
			return Array.Find(minions, m => m.name == name);
		}

		public MinionAttackParameters GetMinionAttack(string name)
		{
			return Array.Find(minionAttacks, m => m.name == name);
		}

		public MinionMotionParameters GetMinionMotion(string name)
		{
			return Array.Find(minionMotion, m => m.name == name);
		}

		public HazardParameters GetHazard(string name)
		{
			return Array.Find(hazards, h => h.name == name);
		}

		/// <summary>
		/// index is -1 when nothing matches.
		/// </summary>
		public ModifierParameters GetModifier(string name, out int index)
		{
			index = Array.FindIndex(modifiers, m => m.name == name);
			if (index != -1)
				return modifiers[index];

			return null;
		}

		/// <summary>
		/// Sends the whole configuration as one compact JSON string, which Read takes back with a
		/// single ReadString.
		/// </summary>
		public void Write(NetworkWriter writer)
		{
			writer.Write(_SerializeToContainer(false));
		}

		/// <summary>
		/// Any failure, including malformed JSON, is logged and returned as null rather than
		/// thrown.
		/// </summary>
		public static GameParameters Read(NetworkReader reader)
		{
			try
			{
				string containerSerialization = reader.ReadString();
				return _DeserializeFromContainer(containerSerialization);
			}
			catch (Exception exception)
			{
				Debug.LogErrorFormat("Cannot read config from network reader! ({0})", exception.Message);
				return null;
			}
		}

		/// <summary>
		/// Chunks are written in a fixed order with config first, and the reader relies on this:
		/// its gameplayEvents case writes into the object built from the config chunk. Hero weapons
		/// go under the key "vikingWeapon", and both readers match that exact string, so renaming
		/// it on one side only drops those weapons on load. Bosses, heroes, gadgets, other items,
		/// minion attacks and minion motion get no chunks of their own.
		/// </summary>
		string _SerializeToContainer(bool prettyPrint)
		{
			var container = new JsonContainer();

			//general settings
			container.AddChunk("config", this);

			foreach (var bossWeapon in bossWeapons)
			{
				container.AddChunk("bossWeapon", bossWeapon);
			}

			foreach (var heroWeapon in heroWeapons)
			{
				container.AddChunk("vikingWeapon", heroWeapon);
			}

			foreach (var minion in minions)
			{
				container.AddChunk("minion", minion);
			}

			foreach (var hazard in hazards)
			{
				container.AddChunk("hazard", hazard);
			}

			foreach (var modifier in modifiers)
			{
				container.AddChunk("modifier", modifier);
			}

			//gameplay events
			container.AddChunk("gameplayEvents", gameplayEvents);

			return JsonUtility.ToJson(container, prettyPrint);
		}

		/// <summary>
		/// Builds a fresh GameParameters from the config chunk and replaces its five item arrays
		/// with the objects read from their chunks, in file order. A chunk whose object is not of
		/// the expected type adds a null entry, and a null container returns null.
		/// </summary>
		static GameParameters _DeserializeFromContainer(string containerSerialization)
		{
			GameParameters result = null;
			var container = JsonUtility.FromJson<JsonContainer>(containerSerialization);

			List<BossWeaponParams> tempBossWeapons = new List<BossWeaponParams>();
			List<HeroWeaponParams> tempHeroWeapons = new List<HeroWeaponParams>();
			List<MinionParameters> tempMinions = new List<MinionParameters>();
			List<HazardParameters> tempHazards = new List<HazardParameters>();
			List<ModifierParameters> tempModifiers = new List<ModifierParameters>();
			
			if (container != null)
			{
				for (int i = 0; i < container.chunks.Count; ++i)
				{
					var chunk = container.chunks[i];
					switch (chunk.key)
					{
						case "config":
							result = chunk.GetScriptableObject() as GameParameters;
							break;

						case "bossWeapon":
							var bossWeapon = chunk.GetScriptableObject() as BossWeaponParams;
							tempBossWeapons.Add(bossWeapon);
							break;

						case "vikingWeapon":
							var vikingWeapon = chunk.GetScriptableObject() as HeroWeaponParams;
							tempHeroWeapons.Add(vikingWeapon);
							break;

						case "minion":
							var minion = chunk.GetScriptableObject() as MinionParameters;
							tempMinions.Add(minion);
							break;

						case "hazard":
							var hazard = chunk.GetScriptableObject() as HazardParameters;
							tempHazards.Add(hazard);
							break;

						case "modifier":
							var modifier = chunk.GetScriptableObject() as ModifierParameters;
							tempModifiers.Add(modifier);
							break;

						// Needs the config chunk to appear earlier in the list, since this case
						// writes into result.
						case "gameplayEvents":
							result.gameplayEvents = chunk.GetScriptableObject() as GameplayEventsParams;
							break;
						// A heroColors chunk is read and its object discarded.
						case "heroColors":
							chunk.GetScriptableObject();
							break;
					}
				}

				//update arrays
				result.bossWeapons = tempBossWeapons.ToArray();
				result.heroWeapons = tempHeroWeapons.ToArray();
				result.minions = tempMinions.ToArray();
				result.hazards = tempHazards.ToArray();
				result.modifiers = tempModifiers.ToArray();

				return result;
			}

			return null;
		}

		//in case we want to retain references to all the various scriptable objects and paste serialized values into existing scriptable objects
		static void _DeserializeFromContainer(string containerSerialization, GameParameters existingParameters)
		{
			GameParameters result = null;
			var container = JsonUtility.FromJson<JsonContainer>(containerSerialization);
			if (container != null)
			{
				for (int i = 0; i < container.chunks.Count; ++i)
				{
					var chunk = container.chunks[i];
					switch (chunk.key)
					{
						case "config":
							result = chunk.GetScriptableObject() as GameParameters;
							break;

						case "bossWeapon":
							chunk.WriteScriptableObjectToList(existingParameters.bossWeapons);
							break;

						case "vikingWeapon":
							chunk.WriteScriptableObjectToList(existingParameters.heroWeapons);
							break;

						case "minion":
							chunk.WriteScriptableObjectToList(existingParameters.minions);
							break;

						case "hazard":
							chunk.WriteScriptableObjectToList(existingParameters.hazards);
							break;

						case "modifier":
							chunk.WriteScriptableObjectToList(existingParameters.modifiers);
							break;

						case "gameplayEvents":
							chunk.WriteScriptableObject(existingParameters.gameplayEvents);
							break;
						// Here continue only moves on to the next chunk, the same as break would
						// inside this loop.
						case "heroColors":
							continue;
					}
				}

				// Only these two top-level fields are taken from the config chunk, and every other
				// top-level setting of existingParameters keeps its value. result must have been
				// set by a config chunk before this point.
				existingParameters.heroLifePoolCount = result.heroLifePoolCount;
				existingParameters.heroRespawnInvincibilityTime = result.heroRespawnInvincibilityTime;

			}
		}

		/// <summary>
		/// An empty file returns null without logging; a missing file or bad JSON is logged and
		/// also gives null.
		/// </summary>
		public static GameParameters ReadFromFile(string jsonPath)
		{
			try
			{
				string containerSerialization = File.ReadAllText(jsonPath);
				if (!string.IsNullOrEmpty(containerSerialization))
				{
					return _DeserializeFromContainer(containerSerialization);
				}
			}
			catch (Exception exception)
			{
				Debug.LogErrorFormat("Cannot read config from path {0} ({1})", jsonPath, exception.Message);
			}
			return null;
		}

		/// <summary>
		/// Fills the given parameters in place. An empty file leaves them unchanged, and errors are
		/// logged, not thrown.
		/// </summary>
		public static void LoadFromFile(string jsonPath, GameParameters parameters)
		{
			try
			{
				string containerSerialization = File.ReadAllText(jsonPath);
				if (!string.IsNullOrEmpty(containerSerialization))
				{
					_DeserializeFromContainer(containerSerialization, parameters);
				}
			}
			catch (Exception exception)
			{
				Debug.LogErrorFormat("Cannot read config from path {0} ({1})", jsonPath, exception.Message);
			}
		}

		/// <summary>
		/// Writes indented JSON, the same text GetJson returns. File errors are not caught here and
		/// reach the caller.
		/// </summary>
		public void DumpToFile(string jsonPath)
		{
			string containerSerialization = _SerializeToContainer(true);
			File.WriteAllText(jsonPath, containerSerialization);
		}

		public string GetJson()
		{
			return _SerializeToContainer(true);
		}

		bool _isCopy = false;

		public bool IsCopy
		{
			get { return _isCopy; }
		}

		public IModifiableContainer GetShallowCopy()
		{
			return _safeCopy;
		}

		public void DestroyShallowCopy()
		{
			_safeCopy = null;
		}

		/// <summary>
		/// Only the first call after OnEnable or DestroyShallowCopy makes a clone; later calls keep
		/// the existing one. MemberwiseClone copies value fields, so AI levels or autobots changed
		/// on the copy leave the asset alone, while the item arrays stay shared references.
		/// </summary>
		public void CreateShallowCopy()
		{
			if (_safeCopy == null)
			{
				_safeCopy = MemberwiseClone() as GameParameters;
				_safeCopy._safeCopy = _safeCopy;
				_safeCopy._isCopy = false;
				_safeCopy._isCopy = true;
				_isCopy = false;
			}
		}

		/// <summary>
		/// Unity calls this when the asset is loaded or enabled, and it drops any copy left from
		/// earlier so the asset starts unmodified.
		/// </summary>
		private void OnEnable()
		{
			_isCopy = false;
			_safeCopy = null;
		}

		GameParameters _safeCopy = null;
	}
}
