/*
 * Builds a one-time lineup of hero portraits for the custom-game menu, sorts them into melee and
 * ranged containers, and lets the player toggle which heroes are enabled. Setup clones the
 * template entry once per distinct hero avatar type, pairs each shown entry with a flag variable
 * in _charFlags, and records whether the user owns a matching avatar card. Clicks go through
 * _OnVikingSelected, which will not let an owned hero be disabled unless another owned hero stays
 * enabled. OnResetTab reverts pending edits, and OnCloseParentMenu either resets or applies them,
 * relying on _lineupVikings and _charFlags sharing positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Inventory;
using UnityEngine.UI;

namespace TalviNix.UI
{
	public class CustomGameTab_VikingLineup : CustomGameMenuTab
	{
		[Header("References")]
		public LineupReference vikingsLineupPrefab;
		public RectTransform meleeParent;
		public RectTransform rangeParent;
		public Color desaturatedColor;
		public Color normalColor;
		protected List<LineupReference> _lineupVikings;

		private AvatarLobbyConfiguration[] _allVikingChars;
		private List<CharFlagPairVar> _charFlags;
		private List<int> _allVikingIds;

		/// <summary>
		/// Guards Setup so the entries are built only on the first call; later calls only run the
		/// base setup.
		/// </summary>
		private bool _lineupSet;

		public override void Setup(int tabIdx)
		{
			base.Setup(tabIdx);

			if(!_lineupSet)
			{
				var userItems = GameManagers.Inventory.GetUserItems();
				var itemCards = userItems.GetItems<ItemAvatarCard>();

				_allVikingChars = GameManagers.Avatars.GetAvatars(PlayerFaction.HERO);
				_charFlags      = new List<CharFlagPairVar>();
				_allVikingIds   = new List<int>();
				_lineupVikings  = new List<LineupReference>();

				// Entries are made per distinct avatar type, not per configuration: three
				// configurations sharing two types give two entries.
				for(int i = 0; i < _allVikingChars.Length; ++i)
				{
					if(!_allVikingIds.Contains(_allVikingChars[i].avatarType))
					{
						_allVikingIds.Add(_allVikingChars[i].avatarType);
					}
				}

				int lineupCount = 0;
				for(int i = 0; i < _allVikingIds.Count; ++i)
				{
					var viking          = Instantiate(vikingsLineupPrefab, vikingsLineupPrefab.transform.parent);
					// id is the loop index, while the flag name and both lookups use id + 1, so
					// the first entry maps to hero number 1.
					viking.id           = i;
					_lineupVikings.Add(viking);

					var heroFlag = new CharFlagPairVar($"{PlayableCharactersConfig.HeroLoadOut._heroPrefix}{viking.id + 1}");

					// Only heroes whose flag is originally available are shown and tracked; other
					// slots are nulled here and removed after the loop.
					if(heroFlag != null && heroFlag.OriginalAvailable)
					{
						viking.gameObject.SetActive(true);
						_charFlags.Add(heroFlag);

						var heroLobbyConfig = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.HERO, _lineupVikings[i].id + 1) as AvatarLobbyConfigurationHero;
						var heroParams = MatchMode.Parameters.GetPlayerParameters( PlayerFaction.HERO, _lineupVikings[i].id + 1 ) as HeroParameters;

						if(heroLobbyConfig != null && heroParams != null)
						{
							lineupCount++;

							// Captured per iteration so each listener keeps its own index, counted
							// only over entries that passed both lookups.
							var callbackId = lineupCount - 1;

							_lineupVikings[i].transform.SetParent(heroParams.classType == HeroClassType.melee ? meleeParent : rangeParent);

							_lineupVikings[i].image.sprite         = heroLobbyConfig.portrait;
							// Enabled heroes use normalColor and disabled ones desaturatedColor,
							// the same rule _UpdateVikingsIcon applies later.
							_lineupVikings[i].image.color          = heroFlag.Value ? normalColor : desaturatedColor;
							_lineupVikings[i].nameText.text        = LocalizationManager.Instance.TryGetLocalizedText(heroParams.heroName);

							_lineupVikings[i].button.onClick.AddListener(() => _OnVikingSelected(callbackId));

							Predicate<ItemAvatarCard> vikingCardPred = (ItemAvatarCard card) =>
							{
								var avatarInfo = card.info as AvatarCardInfo;

								return avatarInfo.avatar.Faction == PlayerFaction.HERO && avatarInfo.avatar.avatarType == heroParams.avatarType;
							};

							// Owned is true when the inventory holds a hero-faction avatar card
							// whose avatar type equals this hero's.
							_lineupVikings[i].Owned = itemCards.Find(vikingCardPred) != null;

							heroFlag.Owned = _lineupVikings[i].Owned;
						}
					}
					else
					{
						_lineupVikings[i] = null;
						viking.gameObject.SetActive(false);
					}
				}

				// The template is hidden so only its clones appear.
				vikingsLineupPrefab.gameObject.SetActive(false);

				// Dropping the nulled slots makes list positions line up with _charFlags, which
				// later methods index together.
				_lineupVikings.RemoveAll((LineupReference v) => v == null);

				_lineupSet = true;
			}
		}

		public override void OnResetTab()
		{
			base.OnResetTab();

			for(int i = 0; i < _charFlags.Count; ++i)
			{
				_charFlags[i].Revert();

				_UpdateVikingsIcon(i);
			}
		}

		/// <summary>
		/// Enabling a hero always succeeds; disabling one must pass _CheckForPossibleToggle. The
		/// icon is recoloured either way.
		/// </summary>
		private void _OnVikingSelected(int idx)
		{
			if(_charFlags[idx].Value)
			{
				if(_CheckForPossibleToggle(idx))
				{
					_charFlags[idx].Value = !_charFlags[idx].Value;
				}
			}
			else
			{
				_charFlags[idx].Value = !_charFlags[idx].Value;
			}

			_UpdateVikingsIcon(idx);
		}

		private void _UpdateVikingsIcon(int idx)
		{
			_lineupVikings[idx].image.color = _charFlags[idx].Value ? normalColor : desaturatedColor;
		}

		/// <summary>
		/// Unowned heroes can always be toggled. An owned hero may be turned off only while another
		/// owned hero is on: with owned A and B both on, A can be turned off, and B then stays
		/// locked on.
		/// </summary>
		private bool _CheckForPossibleToggle(int idx)
		{
			if(_lineupVikings[idx].Owned)
			{
				for(int i = 0; i < _lineupVikings.Count; ++i)
				{
					if(_charFlags[i].Value && i != idx && _lineupVikings[i].Owned)
					{
						return true;
					}
				}
			}
			else
			{
				return true;
			}

			return false;
		}

		public override void OnCloseParentMenu(bool discardChanges)
		{
			base.OnCloseParentMenu(discardChanges);

			// Discarding resets each flag and recolours its icon; keeping applies only dirty
			// flags, refreshing the lobby layout for each one.
			for(int i = 0; i < _charFlags.Count; ++i)
			{
				if(discardChanges)
				{
					_charFlags[i].Reset();

					_lineupVikings[i].image.color = _charFlags[i].Value ? normalColor : desaturatedColor;
				}
				else if(_charFlags[i].IsDirty)
				{
					(MenuManager.Instance as LobbyCustomMenuManager).RefreshLobbyLayout();

					_charFlags[i].Apply();
				}
			}
		}
	}
}
