/*
 * Fills a loot row from a DispatchItem. Each UI element is optional, and missing or empty data
 * leaves it unchanged. The quantity is written only for items that are not unique.
 */
using TalviNix.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class LootItem : MonoBehaviour
    {
        public Image icon;
        public Text nameText;
        public Text quantityText;

        public void Setup(DispatchItem item)
        {
            if (icon && item.info.icon)
            {
                icon.sprite = item.info.icon;
            }

            if (nameText && !string.IsNullOrEmpty(item.info.localizedName))
            {
                nameText.text = item.info.localizedName;
            }

            if (!item.info.unique && quantityText)
            {
                quantityText.text = item.quantity.ToString();
            }
        }
    }
}
