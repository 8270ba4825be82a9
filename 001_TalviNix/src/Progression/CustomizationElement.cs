/*
 * One customization option: its display name, id, god level, item provider, target geometry slot
 * type, icon, customizer and prefabs, plus a cached localization tag derived from the name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix.Progression
{
    [Serializable]
    public class CustomizationElement
    {
        private String _localePrefix = "progress_element_";
        public String name;
        [SerializeField, ReadOnly]
        Int32 _elementId;
        [NonSerialized]
        String _elmName_LocTag;
        public Int32 godLevel;
        public ItemProvider itemProvider;
        public CustomizationSlotType geometrySlotType;
        public Sprite icon;
        public Customizer customizer;
        public List<GameObject> prefabs;
        [ReadOnly] public Int32 blueprintInfoId;

        public Int32 ElementId { get => _elementId; set => _elementId = value; }

        public String ElementName_Locale
        {
            get
            {
                return LocalizationManager.Instance != null ? LocalizationManager.Instance.TryGetLocalizedText(LocalizedNameId) : LocalizedNameId;
            }
        }

        public String LocalizedNameId
        {
            get
            {
                // Built once from the name with spaces removed and lowercased, so "Iron Helm"
                // gives "progress_element_ironhelm". NonSerialized keeps this cache out of saved
                // data, so it is rebuilt after loading.
                if (String.IsNullOrEmpty(_elmName_LocTag))
                {
                    _elmName_LocTag = String.Format("{0}{1}", _localePrefix, name.Replace(" ", String.Empty).ToLower());
                }
                return _elmName_LocTag;
            }
        }
    }
}
