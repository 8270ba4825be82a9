/*
 * Gadget configuration that adds an inventory id, a display id, title, description, color and icon
 * to the item parameters.
 */
using UnityEngine;

namespace TalviNix
{
    public class GadgetParams : ItemParameters
    {
        [ReadOnly]
        [Header("Inventory")]
        public int itemInfoId;
        
        [Header("Description")]
        public int id;

        public string title;
        public string description;
        public Color color;

        [Header("Icons")]
        public Sprite icon;
    }
}
