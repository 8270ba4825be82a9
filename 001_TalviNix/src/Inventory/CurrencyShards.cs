/*
 * Currency item whose Use does nothing when applied to another item.
 */
namespace TalviNix.Inventory
{
    public class CurrencyShards : Item
    {
        public override void Use(Item targetItem)
        {
        }
    }
}
