/*
 * Asset describing an avatar card that carries player parameters and an extended description text,
 * creates ItemAvatarCard items, and can be blocked from acquisition by an inspector flag.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
    [CreateAssetMenu(fileName = "AvatarCardInfo", menuName = "TalviNix/Inventory/AvatarCardInfo")]
    public class AvatarCardInfo : ItemInfo
	{
		public PlayerParameters avatar;

		public string localizedExtDescription;

		public bool canBeAquired = true;

        public override Item CreateItem()
        {
            return new ItemAvatarCard() { info = this };
        }
        
        public override bool CanBeAcquired(IItemContainer container)
        {
            return (base.CanBeAcquired(container) && canBeAquired);
        }
    }
}
