/*
 * Marks a transform as a customization slot of a given type, and flags whether that slot needs
 * hiding.
 */
using System;
using UnityEngine;

namespace TalviNix.Progression
{
    [Serializable]
    public struct GeometryCustomizationSlot
    {
        public Transform slotTransform;

        public CustomizationSlotType slotType;

        public bool requiresHiding;
    }
}
