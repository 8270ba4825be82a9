/*
 * Builds one toggle button per selectable map and keeps one MapFlagSingleVar per button, with
 * _mapSelection and _mapEnableFlags sharing the same index. Setup builds the list once and marks a
 * map as owned if the user's arena cards or the Photon match's extra map list name it. Clicking a
 * button toggles that map's flag, refuses to disable the last enabled map, and tints the button
 * normal or desaturated. Closing the parent menu either resets the flags or applies them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.Assets;
using TalviNix.CustomParameters;
using TalviNix.Inventory;

namespace TalviNix.UI
{
    public class CustomGameTab_MapsLineup : CustomGameMenuTab
    {
        [Header("References")]
        public LineupReference mapLineupPrefab;
        public Color desaturatedColor;
        public Color normalColor;

        protected List<LineupReference> _mapSelection;
        private List<MapFlagSingleVar> _mapEnableFlags;
        /// <summary>
        /// Set once the buttons are built, so later Setup calls don't create duplicates.
        /// </summary>
        private bool _mapListPopulated;

        private void Awake()
        {
            // The prefab is an in-scene template that stays hidden; each clone is activated on its
            // own.
            mapLineupPrefab.gameObject.SetActive(false);
        }

        public override void Setup(int tabIdx)
        {
            base.Setup(tabIdx);

            if (!_mapListPopulated)
            {
                _mapEnableFlags = new List<MapFlagSingleVar>();
                _mapSelection = new List<LineupReference>();

                List<ItemArenaCard> myUserArenaCards = GameManagers.Inventory.GetUserItems().GetItems<ItemArenaCard>();
                List<ArenaCardInfo> myDempUserCards = new List<ArenaCardInfo>();

                // Extra owned maps come only from a Photon match manager; otherwise, only
                // inventory cards count.
                if (GameManagers.Match is PhotonMatchManager photonManager)
                    myDempUserCards.AddRange(photonManager.GetAdditionalMapList());

                for (int i = 0; i < MatchMode.MapList.Length; i++)
                {
                    // Check if we have those cards
                    bool ownsCard = true;
                    if (myUserArenaCards.Find(a =>
                            (a.info as ArenaCardInfo).mapName == MatchMode.MapList[i].name) == null 
                        && myDempUserCards.Find(a => a.mapName == MatchMode.MapList[i].name) == null)
                        ownsCard = false;

                    // Check if those are editable flags
                    ISerialisedModifiableParam mapMod = RetrieveMapFlag(MatchMode.MapList[i]);
                    // Maps with no SelectableMap flag, or not listed in the scene manager's
                    // gameScenes, get no button.
                    if (mapMod == null || !SceneManager.Instance.gameScenes.Contains(MatchMode.MapList[i].name))
                        continue;

                    SerialisedModifiableBool modBool = (SerialisedModifiableBool)mapMod;

                    // Only show if they are enabled
                    if (modBool.OriginalValue)
                    {
                        var mf = new MapFlagSingleVar(modBool);

                        _mapEnableFlags.Add(mf);
                        // Index of the flag just added, which is also the button's index in
                        // _mapSelection. The listener captures this per-iteration local.
                        int btnCallback = _mapEnableFlags.Count - 1;

                        LineupReference newLineup = Instantiate(mapLineupPrefab, mapLineupPrefab.transform.parent);
                        newLineup.gameObject.SetActive(true);

                        newLineup.id = btnCallback;
                        newLineup.button.onClick.AddListener(() => OnMapSelected(btnCallback));
                        newLineup.button.interactable = true;
                        newLineup.image.sprite = MatchMode.MapList[i].mapIcon;
                        // The tint shows the current Value, while OriginalValue above decides
                        // whether the map appears at all.
                        newLineup.image.color = modBool.Value ? normalColor : desaturatedColor;
                        newLineup.nameText.text = LocalizationManager.Instance.TryGetLocalizedText(MatchMode.MapList[i].localizedNameTag);
                        newLineup.Owned = ownsCard;

                        _mapSelection.Add(newLineup);
                    }
                }

                mapLineupPrefab.gameObject.SetActive(false);
                _mapListPopulated = true;
            }
        }

        public override void OnResetTab()
        {
            base.OnResetTab();

            for (int i = 0; i < _mapEnableFlags.Count; i++)
            {
                _mapEnableFlags[i].Revert();
                // Refresh visuals
                _mapSelection[i].image.color = _mapEnableFlags[i].Value ? normalColor : desaturatedColor;
            }
        }

        private void OnMapSelected(int mapIdx)
        {
            // Toggle
            MapFlagSingleVar mgsEntry = _mapEnableFlags[mapIdx];
            // Disabling goes through only if some other map is still enabled, so at least one map
            // stays on; enabling always goes through. Example: if only this map is enabled, the
            // click changes nothing and just redraws.
            if (mgsEntry.Value)
            {
                for (int i = 0; i < _mapEnableFlags.Count; i++)
                {
                    if (_mapEnableFlags[i].Value && _mapEnableFlags[i] != mgsEntry)
                    {
                        mgsEntry.Value = !mgsEntry.Value;
                        break;
                    }
                }
            }
            else
            {
                mgsEntry.Value = !mgsEntry.Value;
            }

            // Refresh visuals
            _UpdateMapVisuals(mapIdx);
        }

        public void _UpdateMapVisuals(int idx)
        {
            _mapSelection[idx].image.color = _mapEnableFlags[idx].Value ? normalColor : desaturatedColor;
        }

        public override void OnCloseParentMenu(bool discardChanges)
        {
            base.OnCloseParentMenu(discardChanges);

            for (int i = 0; i < _mapEnableFlags.Count; i++)
            {
                // Discarding calls Reset on each flag and redraws its button. Keeping calls Apply.
                if(discardChanges)
                {
                    // Reset possible changes
                    _mapEnableFlags[i].Reset();
                    // Refresh visuals
                    _mapSelection[i].image.color = _mapEnableFlags[i].Value ? normalColor : desaturatedColor;
                }
                else
                {
                    _mapEnableFlags[i].Apply();
                }
            }
        }

        /// <summary>
        /// Linear search for the first modifiable whose HostNameTag is the map's ContainerName and
        /// whose FieldNameTag is SelectableMap. Returns null when none match; Setup casts a found
        /// result to SerialisedModifiableBool.
        /// </summary>
        private ISerialisedModifiableParam RetrieveMapFlag(GameMap gameMap)
        {
            for (int i = 0, iMax = GameManagers.CustomParams.SerialisedModifiables.Count; i < iMax; i++)
            {
                if (GameManagers.CustomParams.SerialisedModifiables[i].HostNameTag.Equals(gameMap.ContainerName)
                    && GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("SelectableMap"))
                {
                    return GameManagers.CustomParams.SerialisedModifiables[i];
                }
            }

            return null;
        }
    }
}
