/*
 * A rage card definition asset that holds avatars, gadget parameters, a god with a level, and a
 * key; it creates ItemRageCard instances.
 */
namespace TalviNix.Inventory
{
    using UnityEngine;

    using TalviNix.Progression;

    //! Defines an item of type Rage, used to power gadgets
    [CreateAssetMenu(fileName = "RageCardInfo", menuName = "TalviNix/Inventory/RageCardInfo")]
    public class RageCardInfo : ItemInfo
    {
        public PlayerParameters[] avatars;
        public GadgetParams rageParams;
        /// <summary>
        /// The level that ItemRageCard applies to god when the card is first added.
        /// </summary>
        public int godLevel = 1;
        public ItemProvider god;
        public string persistentRageKey;

        public override Item CreateItem()
        {
            return new ItemRageCard { info = this };
        }
    }
}
