/*
 * Describes a blueprint item asset: it creates Blueprint items bound to itself, defers acquisition
 * checks to its result item, and counts as usable only when the container holds every part and
 * enough of the cost item.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
	[CreateAssetMenu(fileName = "BlueprintInfo", menuName = "TalviNix/Inventory/BlueprintInfo")]
	public class BlueprintInfo : ItemInfo
	{
		[System.Serializable]
		public class BlueprintPart
		{
			public ItemInfo item;
			public int quantity = 1;
		}

		public ItemInfo result;
		public BlueprintPart cost;
		public BlueprintPart[] parts;
		/// <summary>
		/// WILL create result when constructed
		/// </summary>
		public bool autoConstruct;
        /// <summary>
        /// The `new` modifier hides the base quantity field, so code reading quantity through an
        /// ItemInfo reference sees the base value.
        /// </summary>
        public new int quantity = 1;

		//will consume the costs when used
		public bool consumeOnUse;

        public override Item CreateItem()
        {
			return new Blueprint() { info = this };
        }

        public override bool CanBeAcquired(IItemContainer container)
		{
			if(result == null)
			{
				Debug.LogError("No result for this blueprint: " + name);
				return false;
			}

			return result.CanBeAcquired(container);
		}

        public virtual bool CanBeUsed(IItemContainer container)
		{
			// The cost check runs only after all parts pass.
			return _CheckParts(container) && _CheckCost(container);
		}

		public virtual int GetCostQuantity(IItemContainer container)
		{
			return cost.quantity;
		}

		protected int _GetPartsCount(IItemContainer container)
		{
			int count = 0;

			//check parts
			for (int i = 0; i < parts.Length; i++)
			{
				var item = container.GetItem(parts[i].item);
				// A part counts only if its stack meets the quantity; needing 3 and holding 2
				// fails.
				if (item != null && item.count >= parts[i].quantity)
					count++;
			}

			return count;
		}

		protected virtual bool _CheckParts(IItemContainer container)
		{
			// Duplicate part entries are each checked against the same stack.
			return _GetPartsCount(container) == parts.Length;
		}

		private bool _CheckCost(IItemContainer container)
		{
			var item = container.GetItem(cost.item);
			if (item == null || item.count < GetCostQuantity(container))
				return false;

			return true;
		}
	}
}
