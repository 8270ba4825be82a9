/*
 * Drives two fixed grids of rage buttons, melee and range, each set up in the scene with a gadget
 * id. On the first Setup, every entry whose gadget is found gets a CharFlagPairVar keyed by that
 * id, plus an icon, a localized title, an ownership mark from the user's rage cards and a click
 * listener. Clicking toggles the flag, but an owned rage can only be turned off while another
 * owned rage of the same class stays enabled. Each button's tint follows its flag. Closing the
 * parent menu either resets the flags or applies the changed ones after a lobby layout refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.Inventory;

namespace TalviNix.UI
{
    public class CustomGameTab_RageLineup : CustomGameMenuTab
    {
        [Header("References")]
        public LineupReference[] meleeRageLineups;
        public LineupReference[] rangeRageLineups;
        public Color desaturatedColor;
        public Color normalColor;

        /// <summary>
        /// Keyed by gadget id. Only lineup entries whose gadget exists get a flag.
        /// </summary>
        private Dictionary<int, CharFlagPairVar> _meleeRageFlags, _rangedRageFlags;
        private bool _rageListsPopulated;
        /// <summary>
        /// Maps a gadget id to whether the user owns a matching rage card, for both classes. Ids
        /// must be unique across both arrays, because Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<int, bool> _owingTable;

        public override void Setup(int tabIdx)
        {
            base.Setup(tabIdx);

            if (!_rageListsPopulated)
            {
                _meleeRageFlags = new Dictionary<int, CharFlagPairVar>();
                _rangedRageFlags = new Dictionary<int, CharFlagPairVar>();

                _owingTable = new Dictionary<int, bool>();

                GadgetParams gadgetParams = null;

                // The user's rage cards, matched to gadgets by rageParams.id.
                List<ItemRageCard> myUserArenaCards = GameManagers.Inventory.GetUserItems().GetItems<ItemRageCard>();

                // Loop rages
                for (int i = 0; i < meleeRageLineups.Length; i++)
                {
                    gadgetParams = MatchMode.Parameters.GetHeroGadget(meleeRageLineups[i].id);
                    // Entries with no matching gadget are left as they are and never get a
                    // listener.
                    if (gadgetParams != null)
                    {
                        // Captured by the click listener, so the button reports its gadget id.
                        int callbackId = meleeRageLineups[i].id;
                        var rage = new CharFlagPairVar(PlayableCharactersConfig.GadgetSelectable._gadgetPrefix + callbackId);

                        _meleeRageFlags.Add(callbackId, rage);

                        meleeRageLineups[i].image.sprite = gadgetParams.icon;
                        meleeRageLineups[i].nameText.text = LocalizationManager.Instance.TryGetLocalizedText(gadgetParams.title);

                        meleeRageLineups[i].button.onClick.AddListener(() => _OnRageSelected(callbackId));
                        meleeRageLineups[i].image.color = rage.Value ? normalColor : desaturatedColor;

                        // The rage counts as owned if any rage card's rageParams.id equals this
                        // gadget's id.
                        bool ownsRage = myUserArenaCards.Find(card => (card.info as RageCardInfo).rageParams.id == gadgetParams.id) != null;
                        meleeRageLineups[i].Owned = ownsRage;
                        _owingTable.Add(meleeRageLineups[i].id, ownsRage);
                    }
                }

                // Loop rages
                for (int i = 0; i < rangeRageLineups.Length; i++)
                {
                    // Same steps as the melee loop, filling _rangedRageFlags.
                    gadgetParams = MatchMode.Parameters.GetHeroGadget(rangeRageLineups[i].id);
                    if (gadgetParams != null)
                    {
                        int callbackId = rangeRageLineups[i].id;
                        var rage = new CharFlagPairVar(PlayableCharactersConfig.GadgetSelectable._gadgetPrefix + callbackId);

                        _rangedRageFlags.Add(callbackId, rage);

                        rangeRageLineups[i].image.sprite = gadgetParams.icon;
                        rangeRageLineups[i].nameText.text = LocalizationManager.Instance.TryGetLocalizedText(gadgetParams.title);

                        rangeRageLineups[i].button.onClick.AddListener(() => _OnRageSelected(callbackId));
                        rangeRageLineups[i].image.color = rage.Value ? normalColor : desaturatedColor;

                        bool ownsRage = myUserArenaCards.Find(card => (card.info as RageCardInfo).rageParams.id == gadgetParams.id) != null;                        
                        rangeRageLineups[i].Owned = ownsRage;
                        _owingTable.Add(rangeRageLineups[i].id, ownsRage);
                    }
                }

                _rageListsPopulated = true;
            }
        }

        private void _OnRageSelected(int ragedId)
        {
            // Melee is checked first, so an id present in both dictionaries would only ever toggle
            // the melee flag.
            if (_meleeRageFlags.ContainsKey(ragedId))
            {
                // Toggle
                if (_meleeRageFlags[ragedId].Value)
                {
                    // If true check for other enabled, otherwise it won't enable till something else is activated
                    if (_CheckForPossibleToggle(ragedId, HeroClassType.melee))
                    {
                        _meleeRageFlags[ragedId].Value = !_meleeRageFlags[ragedId].Value;
                    }
                }
                else
                {
                    // Turning a rage on is never blocked.
                    _meleeRageFlags[ragedId].Value = !_meleeRageFlags[ragedId].Value;
                }

                // Refresh visuals
                _SetImageVisibility(HeroClassType.melee, ragedId, _meleeRageFlags[ragedId].Value);
            }
            else if (_rangedRageFlags.ContainsKey(ragedId))
            {
                // Toggle
                if (_rangedRageFlags[ragedId].Value)
                {
                    // If true check for other enabled, otherwise it won't enable till something else is activated
                    if (_CheckForPossibleToggle(ragedId, HeroClassType.range))
                    {
                        _rangedRageFlags[ragedId].Value = !_rangedRageFlags[ragedId].Value;
                    }
                }
                else
                {
                    _rangedRageFlags[ragedId].Value = !_rangedRageFlags[ragedId].Value;
                }

                // Refresh visuals
                _SetImageVisibility(HeroClassType.range, ragedId, _rangedRageFlags[ragedId].Value);
            }
        }

        /// <summary>
        /// Tells whether the rage with this id may be turned off, based on ownership and the other
        /// flags of its class.
        /// </summary>
        private bool _CheckForPossibleToggle(int id, HeroClassType classType)
        {
            // Unowned rages can always be turned off.
            if (!_owingTable[id])
                return true;

            LineupReference[] checker;
            Dictionary<int, CharFlagPairVar> target;
            if (classType == HeroClassType.melee)
            {
                checker = meleeRageLineups;
                target = _meleeRageFlags;
            }
            else
            {
                checker = rangeRageLineups;
                target = _rangedRageFlags;
            }

            // Returns true if any other owned rage of the same class is enabled. Example: melee
            // ids 10 and 11 are both owned and only 10 is on; clicking 10 finds no match and
            // returns false, so 10 stays on. With 11 on as well, it returns true.
            for (int i = 0; i < checker.Length; i++)
            {
                // Lineup entries whose gadget was not found in Setup have no flag and are skipped.
                if (target.ContainsKey(checker[i].id) && target[checker[i].id].Value && checker[i].id != id && _owingTable[checker[i].id])
                {
                    return true;
                }
            }

            return false;
        }

        public override void OnResetTab()
        {
            base.OnResetTab();

            // Reset possible changes
            foreach (var item in _meleeRageFlags)
            {
                // Each flag is reverted, then its button is redrawn to match.
                item.Value.Revert();
                // Refresh visuals
                _SetImageVisibility(HeroClassType.melee, item.Key, item.Value.Value);
            }
            foreach (var item in _rangedRageFlags)
            {
                item.Value.Revert();
                // Refresh visuals
                _SetImageVisibility(HeroClassType.range, item.Key, item.Value.Value);
            }
        }

        public override void OnCloseParentMenu(bool discardChanges)
        {
            base.OnCloseParentMenu(discardChanges);

            // Discarding resets every flag and redraws its button. Otherwise, only dirty flags are
            // applied, each right after a lobby layout refresh.
            foreach (var item in _meleeRageFlags)
            {
                if (discardChanges)
                {
                    // Reset possible changes
                    item.Value.Reset();
                    // Refresh visuals
                    _SetImageVisibility(HeroClassType.melee, item.Key, item.Value.Value);
                }
                else
                {
                    // Check dirtiness
                    if (item.Value.IsDirty)
                    {
                        ((LobbyCustomMenuManager)MenuManager.Instance).RefreshLobbyLayout();
                        item.Value.Apply();
                    }
                }
            }
            foreach (var item in _rangedRageFlags)
            {
                if (discardChanges)
                {
                    // Reset possible changes
                    item.Value.Reset();
                    // Refresh visuals
                    _SetImageVisibility(HeroClassType.range, item.Key, item.Value.Value);
                }
                else
                {
                    // Check dirtiness
                    if (item.Value.IsDirty)
                    {
                        ((LobbyCustomMenuManager)MenuManager.Instance).RefreshLobbyLayout();
                        item.Value.Apply();
                    }
                }
            }
        }

        /// <summary>
        /// Recolors the first button of the given class whose id matches. Ids with no button are
        /// ignored.
        /// </summary>
        private void _SetImageVisibility(HeroClassType heroClass, int gadgetId, bool enabled)
        {
            if (heroClass == HeroClassType.melee)
            {
                for (int i = 0; i < meleeRageLineups.Length; i++)
                {
                    if (meleeRageLineups[i].id == gadgetId)
                    {
                        meleeRageLineups[i].image.color = enabled ? normalColor : desaturatedColor;
                        break;
                    }
                }
            }
            else if (heroClass == HeroClassType.range)
            {
                for (int i = 0; i < rangeRageLineups.Length; i++)
                {
                    if (rangeRageLineups[i].id == gadgetId)
                    {
                        rangeRageLineups[i].image.color = enabled ? normalColor : desaturatedColor;
                        break;
                    }
                }
            }
        }
    }
}
