/*
 * Base item preview: SetItem stores the item and calls the _Setup hook, and Activate later pushes
 * name, icon and description text into whichever display fields are assigned.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
	public class ItemPreview : MonoBehaviour
	{
		public LocalizedText nameText;
		public LocalizedText descriptionText;
		public SpriteRenderer spriteRenderer;
		public bool showQuantity;

		protected ItemInfo _itemInfo;
		protected int _quantity;

		public virtual void SetItem(ItemInfo info)
		{
			_itemInfo = info;
			_Setup();
		}

		public virtual void SetNameText(LocalizedText localizedText)
		{
			nameText = localizedText;
		}

		public virtual void SetDescriptionText(LocalizedText localizedText)
		{
			descriptionText = localizedText;
		}

		public virtual void SetQuantity(int quantity)
		{
			_quantity = quantity;
		}

		public virtual void Activate()
		{
			if(_itemInfo == null)
			{
				return;
			}
			if(nameText)
			{
				nameText.SetLocalizedId(_itemInfo.localizedName);
			}
			if(descriptionText)
			{
				// The description field holds the stored quantity when showQuantity is set and is
				// cleared otherwise.
				if(showQuantity)
				{
					descriptionText.SetText(_quantity.ToString());
				}
				else
				{
					descriptionText.SetText("");
				}
			}
			if(spriteRenderer)
			{
				spriteRenderer.sprite = _itemInfo.icon;
			}
		}

		protected virtual void _Setup()
		{
		}
	}
}
