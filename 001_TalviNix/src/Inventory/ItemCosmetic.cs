/*
 * A cosmetic item that unlocks its cosmetic element whenever it is added.
 */
namespace TalviNix.Inventory
{
	using TalviNix.Progression;
	public class ItemCosmetic : Item
    {
        public override int Add(int quantity, bool isNew)
		{
			// Direct cast: info must be a CosmeticItemInfo or this throws; the unlock runs on
			// every add.
			ProgressionManager.UnlockCosmeticElement(((CosmeticItemInfo)info).elementId);
            if (isNew)
            {
                ProgressionManager.SetNewElementStatus(((CosmeticItemInfo)info).elementId, true);
            }
            return base.Add(quantity, isNew);
		}

		public override void Use(Item targetItem)
		{

		}
	}
}
