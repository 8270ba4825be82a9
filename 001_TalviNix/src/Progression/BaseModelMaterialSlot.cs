/*
 * Ties a material-name fragment to a customization slot type, serialised for the inspector.
 */
using System;
using UnityEngine;

namespace TalviNix.Progression
{
    [Serializable]
    public struct BaseModelMaterialSlot
    {
        public string materialContainsName;

        public CustomizationSlotType slotType;
    }
}
