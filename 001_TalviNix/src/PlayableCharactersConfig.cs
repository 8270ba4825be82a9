/*
 * Holds the boss, hero and gadget loadouts as asset data and works out which characters and
 * gadgets a human or a bot may pick. The indexers return an entry's prepared shallow copy when one
 * exists, otherwise the stored entry. The selection methods build a list of entries that pass
 * _ValidateCharLoadout or _ValidateGadget, then make a random, next or previous pick from that
 * list, wrapping at its ends. A hero's gadgets are matched by its class and avatar id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using TalviNix.CustomParameters;
using TalviNix.Progression;


namespace TalviNix
{
	[CreateAssetMenu(fileName = "PlayableCharactersConfig", menuName = "TalviNix/Config/Game/PlayableCharactersConfig")]
	public class PlayableCharactersConfig : ScriptableObject
	{
		[Header("BossLoadOuts")]
		[SerializeField]
		protected BossLoadOut[] bossLoadOuts;

		[Header("HeroLoadOuts")]
		[SerializeField]
		protected HeroLoadOut[] heroLoadOuts;

		[SerializeField, Header("Rages")]
		protected GadgetLoadout[] gadgetLoadouts;

		/// <summary>
		/// When set, a human's picks must also be owned as inventory items; when cleared, only the
		/// open flags are checked.
		/// </summary>
		[Header("Inventory validation")]
		public bool validateHumanPlayers = true;
		public bool validateBotPlayers = true;

		/// <summary>
		/// idx indexes the faction's own array with no range check here; any faction other than
		/// BOSS or HERO gives null.
		/// </summary>
		public CharacterLoadOut this[PlayerFaction faction, int idx]
		{
			get
			{
				switch (faction)
				{
					case PlayerFaction.BOSS:
						// GetShallowCopy is null until CreateShallowCopy has run, and in that case
						// the stored entry is returned.
						return (bossLoadOuts[idx].GetShallowCopy() as BossLoadOut) ?? bossLoadOuts[idx];
					case PlayerFaction.HERO:
						return (heroLoadOuts[idx].GetShallowCopy() as HeroLoadOut) ?? heroLoadOuts[idx];
					default:
						break;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns the first entry, in array order, whose class matches and whose heroId is either
		/// negative (any hero of that class) or equal to heroAvatarId. A class-wide entry listed
		/// before a hero-specific one therefore hides it. With the default of -1, only class-wide
		/// entries match.
		/// </summary>
		public GadgetLoadout this[HeroClassType classType, int heroAvatarId = -1]
		{
			get
			{
				for (int i = 0; i < gadgetLoadouts.Length; ++i)
				{
					if (gadgetLoadouts[i].classType == classType)
					{
						if (gadgetLoadouts[i].heroId < 0 || gadgetLoadouts[i].heroId == heroAvatarId)
						{
							return gadgetLoadouts[i];
						}
					}
				}
				return null;
			}
		}

		public GadgetLoadout GetGadgetByIndex(int index)
		{
			return gadgetLoadouts[index];
		}

		public HeroLoadOut GetHeroById(int avatarId)
		{
			for (int i = 0; i < heroLoadOuts.Length; i++)
			{
				if (heroLoadOuts[i].AvatarId == avatarId)
					return heroLoadOuts[i];
			}
			return null;
		}

		public int BossesCount
		{
			get { return bossLoadOuts.Length; }
		}

		public int HeroesCount
		{
			get { return heroLoadOuts.Length; }
		}

		public int HeroGadgetsCount
		{
			get { return gadgetLoadouts.Length; }
		}

		/// <summary>
		/// Collects every valid avatar of the faction together with its ability flags and picks one
		/// at random. For heroes it also picks a random valid gadget. It returns null when no
		/// avatar passes validation, and an aiLevel above zero applies the bot rules.
		/// </summary>
		public CharacterDescription GetRandomCharacter(PlayerFaction faction, int aiLevel = 0)
		{
			CharacterDescription ret = new CharacterDescription();
			int abilityFlag = 0;
			int count = (faction == PlayerFaction.BOSS) ? BossesCount : HeroesCount;
			List<int[]> avatarIds = new List<int[]>();
			for (int i = 0; i < count; i++)
			{
				CharacterLoadOut currentLoadOut = this[faction, i];
				if(_ValidateCharLoadout(currentLoadOut, aiLevel > 0, out abilityFlag))
				{
					avatarIds.Add(new int[] { currentLoadOut.AvatarId, abilityFlag });
				}
			}
			if(avatarIds.Count == 0)
			{
				return null;
			}
			int[] result = avatarIds[UnityEngine.Random.Range(0, avatarIds.Count)];
			ret.avatarId = result[0];
			// Stays 0 for bosses, and for heroes that have no valid gadget.
			ret.gadgetId = 0;
			ret.abilityFlags = result[1];
			if(faction == PlayerFaction.HERO)
			{
				int heroAvatarId = ret.avatarId;
				var heroGadgets = this[GetHeroById(heroAvatarId).HeroClass, heroAvatarId];
				var selectable = _GetRandomGadget(heroGadgets, aiLevel, -1);
				if(selectable != null)
				{
					ret.gadgetId = selectable.Gadgetid;
				}
			}

			return ret;
		}

		/// <summary>
		/// Steps the hero's gadget one place forward or back among the gadgets valid for this
		/// player or bot. Bosses, unknown avatars, and a current gadget that is not in the valid
		/// list come back with the same gadget id.
		/// </summary>
		public CharacterDescription GetNextGadget(PlayerFaction faction, CharacterDescription currntDescription, bool forward, int aiLevel)
		{
			int idx = -1;
			if (faction == PlayerFaction.HERO)
			{
				idx = Array.FindIndex(heroLoadOuts, a => a.AvatarId == currntDescription.avatarId);
				if (idx == -1)
				{
					return currntDescription;
				}

				// idx indexes heroLoadOuts directly, which is the same array the faction indexer
				// reads for HERO.
				var heroGadgets = this[(this[PlayerFaction.HERO, idx] as HeroLoadOut).HeroClass, currntDescription.avatarId];
				var selectable = _GetNextGadget(heroGadgets, currntDescription.gadgetId, aiLevel, forward ? 1 : -1);
				return new CharacterDescription { avatarId = currntDescription.avatarId, gadgetId = selectable != null ? selectable.Gadgetid : currntDescription.gadgetId, abilityFlags = currntDescription.abilityFlags };
			}
			return currntDescription;
		}

		/// <summary>
		/// Moves to the neighbouring valid avatar, wrapping at both ends, and falls back to a
		/// random character when the current avatar is not valid. A hero keeps the current gadget
		/// if it is still valid for the new avatar; otherwise it gets a random valid one.
		/// </summary>
		public CharacterDescription GetNextCharacter(PlayerFaction faction, CharacterDescription characterDescription, bool forward, int aiLevel = 0)
		{
			CharacterDescription ret = new CharacterDescription();
			int idx = -1;
			int count = (faction == PlayerFaction.BOSS) ? BossesCount : HeroesCount;
			List<int[]> avatarIds = new List<int[]>();
			int abilityFlag = 0;
			for (int i = 0; i < count; i++)
			{
				CharacterLoadOut currentLoadOut = this[faction, i];
				if (_ValidateCharLoadout(currentLoadOut, aiLevel > 0, out abilityFlag))
				{
					avatarIds.Add(new int[] { currentLoadOut.AvatarId, abilityFlag });
				}
			}
			idx = avatarIds.FindIndex(ap => ap[0] == characterDescription.avatarId);
			if (idx < 0)
			{
				return GetRandomCharacter(faction, aiLevel);
			}
			// Adding the count keeps the value non-negative before the modulo. With 3 valid
			// avatars, going back from index 0 gives (3 + 0 - 1) % 3 = 2, and going forward from 2
			// gives (3 + 2 + 1) % 3 = 0.
			idx = ((avatarIds.Count + idx) + (forward ? 1 : -1)) % avatarIds.Count;
			ret.avatarId = avatarIds[idx][0];
			ret.gadgetId = characterDescription.gadgetId;
			ret.abilityFlags = avatarIds[idx][1];
			if (faction == PlayerFaction.HERO)
			{
				int heroAvatarId = ret.avatarId;
				var heroGadgets = this[GetHeroById(heroAvatarId).HeroClass, heroAvatarId];
				var selectable = _GetRandomGadget(heroGadgets, aiLevel, characterDescription.gadgetId);
				if (selectable != null)
				{
					ret.gadgetId = selectable.Gadgetid;
				}
			}

			return ret;
		}

		/// <summary>
		/// Lists each valid boss once with gadget id -1, and each valid hero once for every open,
		/// valid gadget in its gadget loadout. One hero can therefore yield several entries, and a
		/// hero with no matching loadout yields none. extraPredicate, when given, filters the built
		/// entries; other factions give an empty array.
		/// </summary>
		public PlayableCharacterDescription[] GetAllPlayableCharacters(PlayerFaction faction, int aiLevel = 0, Predicate<PlayableCharacterDescription> extraPredicate = null)
		{
			List<PlayableCharacterDescription> retval = new List<PlayableCharacterDescription>();
			int abilityFlag = 0;
			if (faction == PlayerFaction.BOSS)
			{
				for (int i = 0; i < BossesCount; i++)
				{
					CharacterLoadOut currentLoadOut = this[PlayerFaction.BOSS, i];
					if (_ValidateCharLoadout(currentLoadOut, aiLevel > 0, out abilityFlag))
					{
						var pcd = new PlayableCharacterDescription() {
							faction = faction,
							prettyName = _GeneratePrettyName(faction, this[PlayerFaction.BOSS, i].AvatarId, -1),
							characterDescription = new CharacterDescription
							{
								avatarId = this[PlayerFaction.BOSS, i].AvatarId,
								gadgetId = -1,
								abilityFlags = abilityFlag,
							}
						};
						if (extraPredicate == null || extraPredicate(pcd) == true)
						{
							retval.Add(pcd);
						}
					}
				}
				return retval.ToArray();
			}
			else if (faction == PlayerFaction.HERO)
			{
				for (int i = 0; i < HeroesCount; i++)
				{
					CharacterLoadOut currentLoadOut = this[PlayerFaction.HERO, i];
					if (_ValidateCharLoadout(currentLoadOut, aiLevel > 0, out abilityFlag))
					{
						var gadgets = this[heroLoadOuts[i].HeroClass, heroLoadOuts[i].AvatarId];
						if (gadgets != null)
						{
							for (int j = 0; j < gadgets.Length; j++)
							{
								// _ValidateGadget checks this same open flag again, along with
								// ownership.
								bool open = (aiLevel > 0 ?
											gadgets[j].openForBot : gadgets[j].openForPlayer) == true;
								if (open)
								{
									var gadget = gadgets[j];
									if (_ValidateGadget(gadget, aiLevel > 0))
									{
										var pcd = new PlayableCharacterDescription() {
											faction = faction,
											prettyName = _GeneratePrettyName(faction, this[PlayerFaction.HERO, i].AvatarId, gadget.Gadgetid),
											characterDescription = new CharacterDescription
											{
												avatarId = this[PlayerFaction.HERO, i].AvatarId,
												gadgetId = gadget.Gadgetid,
												abilityFlags = abilityFlag,
											}
										};
										if (extraPredicate == null || extraPredicate(pcd) == true)
										{
											retval.Add(pcd);
										}
									}
								}

							}
						}
					}
				}
				return retval.ToArray();
			}
			return new PlayableCharacterDescription[]{ };
		}

		/// <summary>
		/// A hero name joins the localized hero name and the gadget title with an underscore, using
		/// a prefix plus the id for any part whose parameters are missing. A boss name is only the
		/// nickname or its fallback, because the format uses just the first argument.
		/// </summary>
		private string _GeneratePrettyName(PlayerFaction faction, int avatarId, int gadgetId)
		{
			string avatarName = "";
			string gadgetName = "";
			if (faction == PlayerFaction.HERO)
			{
				var hp = GameManagers.Avatars.GetParameters(faction, avatarId) as HeroParameters;
				if (hp != null)
					avatarName = LocalizationManager.Instance.TryGetLocalizedText(hp.heroName);
				else
					avatarName = "Hero_" + avatarId;

				var gp = MatchMode.Parameters.GetHeroGadget(gadgetId) as Gadget_RageItemParams;
				if (gp != null && !string.IsNullOrEmpty(gp.title))
					gadgetName = gp.title;
				else
					gadgetName = "Gadget_" + gadgetId;

				return string.Format("{0}_{1}", avatarName, gadgetName);
			}
			else if (faction == PlayerFaction.BOSS)
			{
				var bp = GameManagers.Avatars.GetParameters(faction, avatarId) as BossParameters;
				if (bp != null && !string.IsNullOrEmpty(bp.nickname))
					avatarName = bp.nickname;
				else
					avatarName = "Boss_" + avatarId;

				return string.Format("{0}", avatarName, gadgetName);
			}

			return "";
		}

		/// <summary>
		/// Returns the preferred gadget as soon as it appears among the valid ones. Otherwise it
		/// returns a uniformly random valid gadget, or null when none is valid.
		/// </summary>
		private GadgetSelectable _GetRandomGadget(GadgetLoadout gadgetLoadout, int aiLevel, int prefferedId = -1)
		{
			List<GadgetSelectable> gadgets = new List<GadgetSelectable>();
			for (int i = 0; i < gadgetLoadout.Length; ++i)
			{
				var current = gadgetLoadout[i];
				if (_ValidateGadget(current, aiLevel > 0))
				{
					if (current.Gadgetid == prefferedId)
					{
						return current;
					}
					gadgets.Add(current);
				}
			}
			if (gadgets.Count > 0)
			{
				return gadgets[UnityEngine.Random.Range(0, gadgets.Count)];
			}
			return null;
		}

		private GadgetSelectable _GetNextGadget(GadgetLoadout gadgetLoadout, int gadgetId, int aiLevel, int direction)
		{
			List<GadgetSelectable> gadgets = new List<GadgetSelectable>();
			for (int i = 0; i < gadgetLoadout.Length; ++i)
			{
				var current = gadgetLoadout[i];
				if (_ValidateGadget(current, aiLevel > 0))
				{
					gadgets.Add(current);
				}
			}
			int idx = gadgets.FindIndex(g => g.Gadgetid == gadgetId);
			if(idx < 0)
			{
				return null;
			}
			// Clamping keeps count + idx + direction non-negative, which the modulo below relies
			// on.
			direction = Mathf.Clamp(direction, -1, 1);
			// With 4 valid gadgets, stepping back from index 0 gives (4 + 0 - 1) % 4 = 3.
			idx = ((gadgets.Count + idx) + (direction)) % gadgets.Count;
			return gadgets[idx];
		}

		/// <summary>
		/// Rejects the loadout when the open flag for the caller (bot or human) is off. The
		/// inventory check runs only when validation is on for that caller, and is skipped when a
		/// custom mode was requested and this peer is not the match master. It fails when the
		/// user's items lack the loadout's item. abilityFlags gets one fixed value before any check
		/// and keeps it.
		/// </summary>
		private bool _ValidateCharLoadout(CharacterLoadOut loadout, bool isBot, out int abilityFlags, bool skipInventoryValidation = false)
		{
			abilityFlags = 0xff;
			// True when validation is switched off for this caller, which skips the inventory
			// check.
			bool validations = false;
			if (isBot)
			{
				validations = !validateBotPlayers;
				if (!loadout.openForBot)
				{
					return false;
				}
			}
			else
			{
				validations = !validateHumanPlayers;
				if (!loadout.openForPlayer)
				{
					return false;
				}
			}
			if (!validations)
			{
				if (!GameManagers.ModeManager.RequestCustomMode || GameManagers.Match.IsMaster())
				{
					var item = GameManagers.Inventory.GetUserItems().GetItem(
												GameManagers.Inventory.Database.GetItemInfo(loadout.parameters.itemInfoId));
					if (item == null)
					{
						return false;
					}
				}

			}
			return true;
		}

		/// <summary>
		/// Follows the same rules as _ValidateCharLoadout, using the item id from the gadget's
		/// parameters.
		/// </summary>
		private bool _ValidateGadget(GadgetSelectable gadget, bool isBot)
		{
			bool validations = false;
			if (isBot)
			{
				validations = !validateBotPlayers;
				if (!gadget.openForBot)
				{
					return false;
				}
			}
			else
			{
				validations = !validateHumanPlayers;
				if (!gadget.openForPlayer)
				{
					return false;
				}
			}
			if (!validations)
			{
				if (!GameManagers.ModeManager.RequestCustomMode || GameManagers.Match.IsMaster())
				{
					var item = GameManagers.Inventory.GetUserItems().GetItem(
												GameManagers.Inventory.Database.GetItemInfo(gadget.gadgetParams.itemInfoId));
					if (item == null)
					{
						return false;
					}
				}

			}
			return true;
		}

		[Serializable]
		public class GadgetLoadout
		{
			public int heroId;
			public HeroClassType classType;
			public GadgetSelectable[] gadgets;
			public int Length
			{
				get
				{
					return gadgets.Length;
				}
			}

			/// <summary>
			/// Returns the gadget's prepared shallow copy when one exists, otherwise the stored
			/// entry.
			/// </summary>
			public GadgetSelectable this[int index]
			{
				get
				{
					return gadgets[index].GetShallowCopy() as GadgetSelectable ?? gadgets[index];
				}
			}
		}

		[Serializable]
		public class GadgetSelectable : IModifiableContainer
		{
			public GadgetParams gadgetParams;

			[BoolModifiableParam("BotFlag", false)]
			public bool openForBot;

			[BoolModifiableParam("PlayerFlag", true)]
			public bool openForPlayer;
			public static readonly string _gadgetPrefix = "HeroGadSel_";

			protected bool _isCopy;
			protected GadgetSelectable _safeCopy;
			private string _containerName;

			public int Gadgetid
			{
				get
				{
					return gadgetParams.id;
				}
			}

			/// <summary>
			/// Built once from the prefix and the gadget id, then cached.
			/// </summary>
			public string ContainerName
			{
				get
				{
					if(string.IsNullOrEmpty(_containerName))
					{
						_containerName = _gadgetPrefix + Gadgetid;
					}
					return _containerName;
				}
			}

			public bool IsCopy
			{
				get
				{
					return _isCopy;
				}
			}

			/// <summary>
			/// MemberwiseClone shares reference fields such as gadgetParams. The copy ends up
			/// marked as a copy and pointing at itself, so GetShallowCopy on the copy returns the
			/// copy; the original ends up marked as not a copy.
			/// </summary>
			public void CreateShallowCopy()
			{
				_safeCopy = MemberwiseClone() as GadgetSelectable;
				_isCopy = false;
				_safeCopy._isCopy = false;
				_safeCopy._isCopy = true;
				_safeCopy._safeCopy = _safeCopy;
			}

			/// <summary>
			/// After this, GetShallowCopy returns null and the indexers fall back to the stored
			/// entry.
			/// </summary>
			public void DestroyShallowCopy()
			{
				_safeCopy = null;
			}

			public IModifiableContainer GetShallowCopy()
			{
				return _safeCopy;
			}

		}

		/// <summary>
		/// Base class for boss and hero loadouts. Copy handling works as in GadgetSelectable, and
		/// AvatarId is read from the shared parameters asset.
		/// </summary>
		public abstract class CharacterLoadOut : IModifiableContainer
		{
			public PlayerParameters parameters;
			[BoolModifiableParam("BotFlag", false)]
			public bool openForBot = true;

			[BoolModifiableParam("PlayerFlag", true)]
			public bool openForPlayer = true;

			protected bool _isCopy;
			protected CharacterLoadOut _safeCopy;

			public int AvatarId
			{
				get
				{
					return parameters.avatarType;
				}
			}

			public abstract string ContainerName
			{ 
				get;
			}

			public bool IsCopy
			{
				get
				{
					return _isCopy;
				}
			}

			public void CreateShallowCopy()
			{
				_safeCopy = MemberwiseClone() as CharacterLoadOut;
				_isCopy = false;
				_safeCopy._isCopy = false;
				_safeCopy._isCopy = true;
				_safeCopy._safeCopy = _safeCopy;
			}

			public void DestroyShallowCopy()
			{
				_safeCopy = null;
			}

			public IModifiableContainer GetShallowCopy()
			{
				return _safeCopy;
			}
		}

		[Serializable]
		public class HeroLoadOut : CharacterLoadOut
		{
			public static readonly string _heroPrefix = "HeroAvatar_";
			private string _containerName;
			public HeroClassType HeroClass
			{ 
				get
				{
					// Requires parameters to be a HeroParameters; with any other type this read
					// fails.
					return (parameters as HeroParameters).classType;
				}
			}
			public override string ContainerName
			{
				get
				{
					if(string.IsNullOrEmpty(_containerName))
					{
						_containerName = _heroPrefix + AvatarId;
					}
					return _containerName;
				}
			}
		}

		[Serializable]
		public class BossLoadOut : CharacterLoadOut
		{
			public static readonly string _bossPrefix = "BossAvatar_";
			private string _containerName;
			public override string ContainerName
			{
				get
				{
					if(string.IsNullOrEmpty(_containerName))
					{
						_containerName = _bossPrefix + AvatarId;
					}
					return _containerName;
				}
			}
		}
	}
}
