namespace TalviNix.Inventory
{
    using UnityEngine;

    // Used to create the item list in the Game's base path
    [CreateAssetMenu(fileName = "ItemInfoList", menuName = "TalviNix/Inventory/ItemInfoList")]
    public class ItemInfoList : ScriptableObject
    {
        public ItemInfo[] itemInfoList;
    }
}
