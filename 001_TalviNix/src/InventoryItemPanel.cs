/*
 * A panel for one inventory item: Setup fills whichever of icon, title and description are
 * assigned, and MarkInactive greys the icon with the desaturation material and color.
 */
using TalviNix.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class InventoryItemPanel : MonoBehaviour
	{
		public Image icon;
		public LocalizedText title;
		public LocalizedText description;
		public LocalizedText ownedStatus;

		/// <summary>
		/// Each reference is checked, so one prefab may omit any of the three; ownedStatus is not
		/// touched here.
		/// </summary>
		public void Setup(ItemInfo itemInfo)
		{
			if (icon)
			{
				icon.sprite = itemInfo.icon;
			}

			if (title)
			{
				title.SetLocalizedId(itemInfo.localizedName);
			}

			if (description)
			{
				description.SetLocalizedId(itemInfo.localizedDescription);
			}
		}

		public void MarkInactive()
		{
			if (icon != null)
			{
				icon.material = VideoManager.Instance.uiDesaturageMaterial;
				icon.color = VideoManager.Instance.uiDesaturateColor;
			}
		}
	}
}
