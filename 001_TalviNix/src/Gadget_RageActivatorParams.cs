/*
 * Gadget asset holding three melee and three ranged rage levels for the rage activator, each level
 * carrying its own cost, three sprites, title, description and color.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "Gadget_RageActivatorParams", menuName = "TalviNix/Config/Hero/Gadgets/Gadget_RageActivatorParams")]
    public class Gadget_RageActivatorParams : GadgetParams
    {
        [Header("Melee Rage Levels")]
        public RageActivatorParameterData meleeRageLevel_1;
        public RageActivatorParameterData meleeRageLevel_2;
        public RageActivatorParameterData meleeRageLevel_3;

        [Header("Range Rage Level")] [Space]
        public RageActivatorParameterData rangeRageLevel_1;
        public RageActivatorParameterData rangeRageLevel_2;
        public RageActivatorParameterData rangeRageLevel_3;
        
        /// <summary>
        /// Serializable, so Unity stores and edits each level inside the asset.
        /// </summary>
        [System.Serializable]
        public struct RageActivatorParameterData
        {
            public int rageCost;
            public Sprite rageIcon;
            public Sprite rageIconBorder;
            public Sprite rageColorFill;
            public string title;
            public string description;
            public Color color;
        }
        
    }
}
