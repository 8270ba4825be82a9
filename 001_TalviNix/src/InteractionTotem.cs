/*
 * Base pay-to-use totem: a player in the trigger spends a currency item from their inventory to
 * draw down unitsAvailable. Subclasses override Interact, the cost, the affordability check and
 * _ConsumeUnits, which turns currency into an effect and returns how much was taken.
 */
using TalviNix.Inventory;
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix
{
	public class InteractionTotem : MonoBehaviour
	{
		public PlayerInteractionTrigger trigger;
		public ItemInfo currencyItem;
		public UnityEvent use;
		public UnityEvent empty;
		public UnityEvent denied;
		public int unitsAvailable = 10;

		public virtual void Interact()
		{
			PlayerEntity triggeringPlayer = trigger.GetInteractingPlayer();
			if (triggeringPlayer)
			{
				IItemContainer inventory = triggeringPlayer.AvatarState.Inventory;
				Item currencyStack = inventory.GetItem(currencyItem);
				if (currencyStack != null && CheckAffordability(currencyStack.count))
				{
					// Cost is the smaller of held currency and remaining units, so 25 held with 10
					// left gives 10. This base _ConsumeUnits returns 0, so nothing is removed and
					// use does not fire.
					int amountSpent = _ConsumeUnits(triggeringPlayer, GetInteractionCost());
					if (amountSpent > 0)
					{
						inventory.RemoveItems(currencyItem, amountSpent);
						unitsAvailable -= amountSpent;
						use.Invoke();
					}
					if (unitsAvailable == 0)
					{
						empty.Invoke();
					}
				}
				else
				{
					denied.Invoke();
				}
			}
		}

		public virtual int GetInteractionCost()
		{
			return Mathf.Min(trigger.GetInteractingPlayer().AvatarState.Inventory.GetItem(currencyItem).count, unitsAvailable);
		}

		public virtual bool CheckAffordability(int currentAmount)
		{
			return (currentAmount > 0);
		}

		protected virtual int _ConsumeUnits(PlayerEntity player, int count)
		{
			return 0;
		}

	}
}
