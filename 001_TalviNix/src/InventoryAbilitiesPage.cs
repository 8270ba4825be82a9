/*
 * Builds the inventory page that shows the current hero avatar card and the rage abilities that
 * avatar can use, each marked as owned or still to be bestowed. Setup caches the item lists of the
 * avatar and ability categories. Each time the tab is highlighted, _Refresh compares the
 * progression's current faction and avatar type with the ones it last built. Only if they differ
 * does it destroy the old panels and clone new ones from itemPrefab under characterList and
 * rageList.
 */
using TalviNix.Inventory;
using TalviNix.Progression;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class InventoryAbilitiesPage : UIMenuTabPage
    {
        public GameObject itemPrefab;
        public ItemCategoryInfo abilitiesCategory;
        public ItemCategoryInfo avatarsCategory;
        public GameObject characterList;
        public GameObject rageList;
        [Space]
        public string bestowedLocaleTag = "menu_inventory_bestowed";
        public string ownedLocaleTag = "menu_inventory_owned";

        /// <summary>
        /// Holds the panels made by the last build. They are destroyed before the next build, so
        /// the list never keeps stale entries.
        /// </summary>
        private List<InventoryItemPanel> _items;
        /// <summary>
        /// Starts at NONE, so the first refresh after Setup rebuilds whenever the current faction
        /// is not NONE.
        /// </summary>
        private PlayerFaction _currentFaction = PlayerFaction.NONE;
        private int _currentAvatar;
        private List<ItemInfo> _avatarInfoList;
        private List<ItemInfo> _abilityInfoList;

        public override void Setup(int tabIdx)
        {
            base.Setup(tabIdx);
            // Resetting to NONE makes the next highlight rebuild even if the selected avatar has
            // not changed.
            _currentFaction = PlayerFaction.NONE;
            _avatarInfoList = GameManagers.Inventory.Database.GetCategoryItems(avatarsCategory);
            _abilityInfoList = GameManagers.Inventory.Database.GetCategoryItems(abilitiesCategory);
        }

        public override void SetHighlight(bool hlState)
        {
            base.SetHighlight(hlState);
            if (hlState)
            {
                _Refresh();
            }
        }

        private void _Refresh()
        {
            // Does nothing until Setup has filled both category lists.
            if(_avatarInfoList !=null && _abilityInfoList != null)
            {
                // A rebuild happens only when the faction or avatar type has changed. Highlighting
                // the tab again with the same selection keeps the existing panels.
                if(_currentFaction != ProgressionManager.CurrentFaction || _currentAvatar != ProgressionManager.CurrentAvatarType)
                {
                    if (_items != null)
                    {
                        for (int i = 0; i < _items.Count; i++)
                        {
                            Destroy(_items[i].gameObject);
                        }
                    }
                    else _items = new List<InventoryItemPanel>();
                    _items.Clear();
                    _currentAvatar = ProgressionManager.CurrentAvatarType;
                    _currentFaction = ProgressionManager.CurrentFaction;

                    // The prefab is kept as an inactive template. It is switched on only while
                    // cloning, so the clones start active, and it is switched off again at the
                    // end.
                    itemPrefab.gameObject.SetActive(true);

                    // Every entry of the avatars category is cast to AvatarCardInfo here, so that
                    // category must hold only that type.
                    ItemInfo avatarInfo = _avatarInfoList.Find(x => (x as AvatarCardInfo).avatar.Faction == _currentFaction && (x as AvatarCardInfo).avatar.avatarType == _currentAvatar);
                    if(avatarInfo != null)
                    {
                        AvatarCardInfo currentAvatarCard = avatarInfo as AvatarCardInfo;
                        // Only the HERO faction gets panels. For any other faction the old panels
                        // are cleared and nothing is added.
                        if (currentAvatarCard && _currentFaction == PlayerFaction.HERO)
                        {
                            GameObject g = Instantiate(itemPrefab, characterList.transform, false);
                            InventoryItemPanel ip = g.GetComponent<InventoryItemPanel>();
                            ip.Setup(currentAvatarCard);
                            // The first graphic of the card becomes the icon; a card with no
                            // graphics keeps the prefab's sprite.
                            if (currentAvatarCard.graphics.Length > 0)
                            {
                                ip.icon.sprite = currentAvatarCard.graphics[0];
                            }
                            ip.ownedStatus.SetText(string.Empty);
                            ip.description.SetText(LocalizationManager.Instance.TryGetLocalizedText(currentAvatarCard.localizedExtDescription));
                            _items.Add(ip);

                            // Walks the ability category and skips entries that are not
                            // RageCardInfo. A card is shown only when its avatars array contains
                            // the current avatar's parameters.
                            for (int j = 0; j < _abilityInfoList.Count; j++)
                            {
                                RageCardInfo ri = _abilityInfoList[j] as RageCardInfo;
                                if(ri!=null)
                                {
                                    if(System.Array.Find<PlayerParameters>(ri.avatars, x => x == currentAvatarCard.avatar))
                                    {
                                        g = Instantiate(itemPrefab, rageList.transform, false);
                                        ip = g.GetComponent<InventoryItemPanel>();
                                        ip.Setup(ri);
                                        _items.Add(ip);

                                        // If the user inventory has no matching item, the ability
                                        // is not owned. The panel is dimmed and, when the god's
                                        // favor config exists, labelled with the bestowed text in
                                        // parentheses, with the god's localized formal name filled
                                        // into its placeholder.
                                        if (GameManagers.Inventory.GetUserItems().GetItem(ri) == null)
                                        {
                                            ip.MarkInactive();
                                            GodFavorData god = GameManagers.Progression.Gods.GetGodFavorConfig(ri.god);
                                            if(god != null)
                                            {
                                                ip.ownedStatus.SetText("(" + string.Format(LocalizationManager.Instance.TryGetLocalizedText(bestowedLocaleTag), LocalizationManager.Instance.TryGetLocalizedText(god.formalNameTag)) + ")");
                                            }
                                        }
                                        else
                                        {
                                            // Owned abilities show the localized owned label in
                                            // parentheses.
                                            ip.ownedStatus.SetText($"({LocalizationManager.Instance.TryGetLocalizedText(ownedLocaleTag)})");
                                        }
                                    }
                                }
                            }
                        }

                    }

                    itemPrefab.gameObject.SetActive(false);
                }
            }
        }
    }
}
