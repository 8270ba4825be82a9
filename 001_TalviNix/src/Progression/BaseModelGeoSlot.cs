/*
 * Pairs an object to hide with a customization slot type, editable in the inspector.
 */
using System;
using UnityEngine;

namespace TalviNix.Progression
{
    [Serializable]
    public struct BaseModelGeoSlot
    {
        public GameObject objectToHide;

        public CustomizationSlotType slotType;
    }
}
