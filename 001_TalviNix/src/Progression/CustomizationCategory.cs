/*
 * Asset grouping customization elements under an icon, a name and an id. It offers lookups by
 * element id and a localized display name built from the category name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TalviNix.Utils;

namespace TalviNix.Progression
{
    [CreateAssetMenu(fileName = "CustomizationCategory", menuName = "TalviNix/Config/Customization/Category")]
    public class CustomizationCategory : ScriptableObject
    {
        /// <summary>
        /// CategoryName_Locale joins this prefix with the lowercased categoryName and keeps spaces,
        /// so "Head Gear" yields "progress_category_head gear".
        /// </summary>
        private String _localePrefix = "progress_category_";
        public Sprite icon;
        public String categoryName;
        [ReadOnly, SerializeField] Int32 _catId;
        public Boolean alternatePreview;
        String _catName_LocTag;

        [Space]
        public List<CustomizationElement> elements;

        public Int32 CategoryId { get => _catId; set => _catId = value; }

        public String CategoryName_Locale
        {
            get
            {
                // The tag is built once and then reused, so later changes to categoryName are not
                // picked up. Without a LocalizationManager the raw tag is returned.
                if (String.IsNullOrEmpty(_catName_LocTag))
                {
                    _catName_LocTag = String.Format("{0}{1}", _localePrefix, categoryName.ToLower());
                }
                return LocalizationManager.Instance != null ? LocalizationManager.Instance.TryGetLocalizedText(_catName_LocTag) : _catName_LocTag;
            }
        }

        ///<summary> Gets element in category using its id </summary>
        public CustomizationElement GetElementById(Int32 id)
        {
            for (Int32 i = 0; i < elements.Count; i++)
            {
                if (elements[i].ElementId == id)
                {
                    return elements[i];
                }
            }
            // A miss returns a new default element instead of null, so callers must compare ids
            // rather than check for null.
            return new CustomizationElement();
        }

        ///<summary> Gets ids of all elements in category </summary>
        public List<Int32> GetAllItems()
        {
            List<Int32> allElements = new List<Int32>();
            if (elements != null)
            {
                for (Int32 i = 0; i < elements.Count; i++)
                {
                    allElements.Add(elements[i].ElementId);
                }
            }
            return allElements;
        }
    }
}
