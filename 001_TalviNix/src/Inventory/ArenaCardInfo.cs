/*
 * Asset describing an arena card: it names a map, creates ItemArenaCard items bound to itself, and
 * can be made unacquirable through an inspector flag.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
    [CreateAssetMenu(fileName = "ArenaCardInfo", menuName = "TalviNix/Inventory/ArenaCardInfo")]
    public class ArenaCardInfo : ItemInfo
    {
		public string mapName;

		public bool canBeAquired = true;

        public override Item CreateItem()
        {
            return new ItemArenaCard() { info = this };
        }

        public override bool CanBeAcquired(IItemContainer container)
        {
            return (base.CanBeAcquired(container) && canBeAquired);
        }
    }
}
