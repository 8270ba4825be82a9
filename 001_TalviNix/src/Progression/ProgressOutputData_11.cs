/*
 * Collects, per avatar, the customization elements supplied by one item provider, and answers
 * which of them a given god level makes available, optionally excluding a list of ids. A separate
 * struct carries one value per god along with a computed total.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Progression
{
    [Serializable]
    public struct BlessingsContainer
    {
        public Int32 avatarId;
        public List<ProgressionElement> progressionElements;

        public List<Int32> GetAvailableElements(Int32 level)
        {
            List<Int32> availableElements = new List<Int32>();
            // Levels of zero or below make nothing available. Otherwise every element whose
            // godLevel is at most the level qualifies; for example, godLevels 1, 2 and 3 with
            // level 2 give the first two ids.
            if (progressionElements == null || level <= 0)
            {
                return availableElements;
            }
            for (Int32 i = 0; i < progressionElements.Count; i++)
            {
                if (progressionElements[i].godLevel <= level)
                {
                    availableElements.Add(progressionElements[i].elementId);
                }
            }
            return availableElements;
        }

        public List<Int32> GetAvailableElements(Int32 level, List<Int32> nonRepeatingElements)
        {
            List<Int32> availableElements = new List<Int32>();
            // A null exclusion list behaves like the single-argument overload.
            if (nonRepeatingElements == null)
            {
                return GetAvailableElements(level);
            }
            if (progressionElements == null || level <= 0)
            {
                return availableElements;
            }
            for (Int32 i = 0; i < progressionElements.Count; i++)
            {
                // Applies the same level rule but skips ids in nonRepeatingElements. With
                // exclusions [5], elements 5 (level 1) and 7 (level 2) at level 2 yield only 7.
                if (progressionElements[i].godLevel <= level && !nonRepeatingElements.Contains(progressionElements[i].elementId))
                {
                    availableElements.Add(progressionElements[i].elementId);
                }
            }
            return availableElements;
        }

        public BlessingsContainer(VikingProgressionProfile vikingProgression, ItemProvider itemProvider)
        {
            // A null profile gives avatar id 0 and an empty element list instead of throwing.
            this.avatarId = vikingProgression != null ? vikingProgression.AvatarType : 0;
            this.progressionElements = new List<ProgressionElement>();
            if (vikingProgression == null)
            {
                return;
            }
            for (Int32 j = 0; j < vikingProgression.customizationCategories.Count; j++)
            {
                for (Int32 k = 0; k < vikingProgression.customizationCategories[j].elements.Count; k++)
                {
                    // Every element in every category of the profile is checked. Only those whose
                    // provider equals the given one are kept, carrying their id and god level.
                    if (vikingProgression.customizationCategories[j].elements[k].itemProvider == itemProvider)
                    {
                        this.progressionElements.Add(new ProgressionElement { itemProvider = itemProvider, elementId = vikingProgression.customizationCategories[j].elements[k].ElementId, godLevel = vikingProgression.customizationCategories[j].elements[k].godLevel});
                    }
                }
            }
        }

        public BlessingsContainer(BossProgressionProfile bossProgression, ItemProvider itemProvider)
        {
            // Mirrors the viking constructor for boss profiles, with the same null handling and
            // provider filter.
            this.avatarId = bossProgression != null ? bossProgression.AvatarType : 0;
            this.progressionElements = new List<ProgressionElement>();
            if (bossProgression == null)
            {
                return;
            }
            for (Int32 j = 0; j < bossProgression.customizationCategories.Count; j++)
            {
                for (Int32 k = 0; k < bossProgression.customizationCategories[j].elements.Count; k++)
                {
                    if (bossProgression.customizationCategories[j].elements[k].itemProvider == itemProvider)
                    {
                        this.progressionElements.Add(new ProgressionElement { itemProvider = bossProgression.customizationCategories[j].elements[k].itemProvider, elementId = bossProgression.customizationCategories[j].elements[k].ElementId, godLevel = bossProgression.customizationCategories[j].elements[k].godLevel });
                    }
                }
            }
        }
    }

    public struct ProgressOutputData
    {
        public Single helValue;
        public Single frejaValue;
        public Single idunValue;
        public Single thorValue;
        public Single lokiValue;
        public Single odinValue;
        /// <summary>
        /// Recomputed on each read as the sum of the six per-god values.
        /// </summary>
        public Single TotalValue { get => helValue + frejaValue + idunValue + thorValue + lokiValue + odinValue; }
    }
}
