/*
 * Region picker. Open shows the menu and stores a callback. Each activation rebuilds one row per
 * configured region code and ticks the row matching the saved setting. Submitting a row moves the
 * tick, focuses the row and passes its code to the callback. The callback, not this menu, saves
 * the choice and closes the picker.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Rewired;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{    
    public class RegionSelectMenu : SimpleMenu<RegionSelectMenu>
    {
        [Header("Parameters")]
        public RegionCodesConfig codesConfig;
        
        [Header("References")]        
        public RegionSelectEntry regionSelectEntryPrefab;               
        public RectTransform entriesParent;
        
        private Action<RegionCode> _onRegionSelected;                
        private List<RegionSelectEntry> _entries;
        private RegionSelectEntry _currentEntry;

        /// <summary>
        /// Each call replaces the previous callback.
        /// </summary>
        public static void Open(Action<RegionCode> OnRegionSelected)
        {
            Show();
            Instance._onRegionSelected = OnRegionSelected;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            _SetupEntries();
        }

        /// <summary>
        /// When a ticked row exists, focus goes to it, overriding the base menu's choice.
        /// </summary>
        public override void AutoSelect(bool state)
        {
            base.AutoSelect(state);
            if (_currentEntry)
            {
                _currentAutoSelect = _currentEntry.selectable;
                _currentEntry.selectable.Select();
            }
        }

        /// <summary>
        /// Reads the saved region once per row, so the tick always reflects the setting at
        /// activation time.
        /// </summary>
        private void _SetupEntries()
        {
            // Rows are created again on every activation; earlier rows are destroyed first.
            if (_entries != null)
            {
                foreach (RegionSelectEntry oldEntry in _entries)
                {
                    // A row that was already destroyed tests false and is skipped.
                    if (oldEntry) Destroy(oldEntry.gameObject);
                }
            }
            _entries = new List<RegionSelectEntry>();
            
            for (int i = 0; i < codesConfig.regionCodes.Length; i++)
            {
                RegionSelectEntry instance = Instantiate(regionSelectEntryPrefab,entriesParent);
                instance.gameObject.SetActive(true);
                instance.Setup(codesConfig.regionCodes[i]);

                // If several rows match, the last one becomes _currentEntry. If none match,
                // _currentEntry keeps whatever it held before the rebuild.
                string rCode = PlatformManager.Instance.GameSettings.regionCode.Value;
                if (instance.Code.code.Equals(rCode))
                {
                    instance.tick.SetActive(true);
                    _currentEntry = instance;
                }
                else
                {
                    instance.tick.SetActive(false);
                }
                
                instance.OnSubmit += entry =>
                {
                    // A row from an earlier build has been destroyed and tests false, so its tick
                    // is not touched.
                    if (_currentEntry)
                    {
                        _currentEntry.tick.SetActive(false);
                    }

                    _currentEntry = entry;
                    _currentEntry.tick.SetActive(true);
                    _currentEntry.selectable.Select();
                    _onRegionSelected?.Invoke(entry.Code);
                };
                                
                _entries.Add(instance);
            }
            // The copies are activated explicitly, so hiding the template afterwards keeps it out
            // of view without affecting them.
            regionSelectEntryPrefab.gameObject.SetActive(false);                                    
            
            // Selectables are refreshed once all rows exist, and AutoSelect then focuses the
            // ticked row.
            _RefreshSelectables();
            AutoSelect(false);
        }        
    }
}
