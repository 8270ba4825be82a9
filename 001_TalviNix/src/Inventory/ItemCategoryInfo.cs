/*
 * Editor-creatable asset holding a category's numeric id, localized name and description, and
 * icon.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
    [CreateAssetMenu(fileName = "ItemCategoryInfo", menuName = "TalviNix/Inventory/ItemCategoryInfo")]
    public class ItemCategoryInfo : ScriptableObject
    {
        public int id;

        public string localizedName;
        public string localizedDescription;

        public Sprite icon;
    }

}
