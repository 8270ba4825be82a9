/*
 * Base asset for a playable character's progression data. Subclasses supply the faction, avatar
 * type, display texts and portrait. The shared code here searches the serialized list of
 * customization categories by walking it in order on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Progression
{
    public abstract class CharacterProgressionProfile : ScriptableObject
    {
        public List<CustomizationCategory> customizationCategories;

        public abstract PlayerFaction Faction
        {
            get;
        }

        public abstract System.Int32 AvatarType
        {
            get;
        }

        public abstract String FormalName
        {
            get;
        }

        public abstract String DetailedDescription
        {
            get;
        }

        public abstract String SecondaryDetailedDescription
        {
            get;
        }

        public abstract Sprite ProfilePicture
        {
            get;
        }

        /// <summary> Gets category by its id </summary>
        /// <param name="id">The id.</param>
        public CustomizationCategory GetCategoryById(Int32 id)
        {
            // Returns the first category whose CategoryId matches. Duplicate ids resolve to the
            // earliest entry, and a miss returns null rather than throwing.
            for (Int32 i = 0; i < customizationCategories.Count; i++)
            {
                if (customizationCategories[i].CategoryId == id)
                {
                    return customizationCategories[i];
                }
            }
            return null;
        }

        /// <summary> Counts every item from every category with the option to specify condition to add an item to a count </summary>
        /// <param name="predicate">The predicate.</param>
        public Int32 GetTotalItemCount(Predicate<CustomizationElement> predicate = null)
        {
            Int32 count = 0;
            for (Int32 i = 0; i < customizationCategories.Count; i++)
            {
                // Without a predicate, each category adds its whole element count; with one, every
                // element is tested. Example: categories holding 3 and 5 elements give 8
                // unfiltered, or 3 if the predicate accepts 2 of the first and 1 of the second.
                if (predicate == null)
                {
                    count += customizationCategories[i].elements.Count;
                }
                else
                {
                    for (Int32 j = 0; j < customizationCategories[i].elements.Count; j++)
                    {
                        if (predicate(customizationCategories[i].elements[j]))
                        {
                            ++count;
                        }
                    }
                }
            }
            return count;
        }
    }
}
