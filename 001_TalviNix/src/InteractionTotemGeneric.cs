/*
 * Toll totem: after the base spending check, it opens the toll menu with a name, a message and
 * activationCost. Each confirm lowers interactionCost by the amount spent. Confirm leaves
 * unitsAvailable unchanged, so empty fires only if it is already zero or below.
 */
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
	public class InteractionTotemGeneric : InteractionTotem
	{
		public int interactionCost = 10;
		public string interactionName;
		public string interactionMessage;

		public override void Interact()
		{
			base.Interact();

			TotemInteractionMenu.TollTotemParam tollParameters = TotemInteractionMenu.TollTotemParam.Create(trigger.GetInteractingPlayer().AvatarState.Inventory, currencyItem, interactionName, interactionMessage);

			tollParameters.activationCost = interactionCost;
			tollParameters.onConsumeCurency = _OnMenuConfirm;

			TotemInteractionMenu.Open(tollParameters);
		}

		private void _OnMenuConfirm(int currencySpent)
		{
			interactionCost -= currencySpent;
			if (unitsAvailable <= 0)
			{
				trigger.Use();
				empty.Invoke();
			}
			use.Invoke();
		}
	}
}
