/*
 * Serializable containers for customization data: unlock records grouped by category, a player's
 * chosen element ids, and a wrapper that gathers each player's slot id and item ids into one JSON
 * string through JsonUtility.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TalviNix.Utils;

namespace TalviNix.Progression
{
    [Serializable]
    public class CustomizationUnlockData
    {
        public Int32 avatarType;
        public List<UnlockCategory> unlockCategories;
        public List<Int32> newItems;

        public Boolean ContainsThis(Int32 elementId)
        {
            // A record with no categories holds nothing; otherwise every category's ids are
            // scanned until the first match.
            if (unlockCategories == null)
            {
                return false;
            }
            for (Int32 i = unlockCategories.Count - 1; i >= 0; i--)
            {
                for (Int32 j = unlockCategories[i].elementIds.Count - 1; j >= 0; j--)
                {
                    if (unlockCategories[i].elementIds[j] == elementId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    [Serializable]
    public class UnlockCategory
    {
        public Int32 categoryId;
        public List<Int32> elementIds;
    }

    [Serializable]
    public class CustomizationConfig
    {
        public Int32[] elementIds;
        public CustomizationConfig()
        {
            // Starts with an empty array, so a fresh config has no elements rather than null ids.
            elementIds = new Int32[0];
        }
    }

    [Serializable]
    public class CustomizationJsonWrap
    {
        [Serializable]
        public class CustomizationContaier
        {
            public Int32 slotId;
            public Int32[] items;
        }

        public List<CustomizationContaier> customizations;

        public void AddPlayer(IPlayerCharacter playerCharacter)
        {
            // The list is created on first use. Each call then appends one entry carrying the
            // player's slot id and customization element ids.
            if (customizations == null)
            {
                customizations = new List<CustomizationContaier>();
            }
            customizations.Add(new CustomizationContaier { slotId = playerCharacter.RoomPlayer.SlotId, items = playerCharacter.Customization.elementIds });
        }

        public String ToJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
