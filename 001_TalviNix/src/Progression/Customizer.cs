using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Inventory;

namespace TalviNix.Progression
{
    /// <summary>
    /// Base class for classes that specify how to create customizations
    /// </summary>
    public abstract class Customizer : ScriptableObject, ICustomizer
    {
        /// <summary>
        /// Shared empty array so the default Initialise allocates only once.
        /// </summary>
        private static GameObject[] s_empty;

        public virtual Boolean AffectsBaseMaterials { get => false; }

        public virtual Boolean AffectsInstatiatedObject { get => false; }

        /// <summary> Initialise the customization on the GeometryCustomizationHelper </summary>
        public virtual GameObject[] Initialise(GeometryCustomizationHelper geoHelper, Int32 slotIdx, CustomizationElement customizationElement)
        {
            if (s_empty == null)
            {
                s_empty = new GameObject[0];
            }
            return s_empty;
        }

        /// <summary>
        /// Checks whether the instantiated preview geometry needs to be reinstantiated
        /// </summary>
        /// <param name="elements">Slots of customization</param>
        /// <param name="referenceReinstationCache"> Cache of slots thats need to be reinstated </param>
        public static Boolean CheckReinstantiatePreviewGeo(List<Int32> elements, ref HashSet<Int32> referenceReinstationCache)
        {
            HashSet<Int32> slotsNeedingReinstation = new HashSet<Int32>();
            Int32 iCachedReinstations = referenceReinstationCache.Count;
            for (Int32 slotIdx = elements.Count - 1; slotIdx >= 0; --slotIdx)
            {
                ProgressionManager.CustomizationElementData elementData = ProgressionManager.GetCustomizationElementData(elements[slotIdx]);
                // Unknown element ids are skipped.
                if (elementData != null && elementData.element.customizer != null && elementData.element.customizer.AffectsInstatiatedObject)
                {
                    slotsNeedingReinstation.Add(slotIdx);
                }
            }
            referenceReinstationCache = slotsNeedingReinstation;
            // Only counts are compared, so a different set of the same size reports no change.
            return iCachedReinstations != slotsNeedingReinstation.Count;
        }
    }
}
