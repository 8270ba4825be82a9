/*
 * A pack item that, when added as new, first adds each listed item stack to the same container.
 */
namespace TalviNix.Inventory
{
    public class ItemPack : Item
    {
        public override int Add(int quantity, bool isNew)
        {
            if (isNew)
            {
                var pack = this.info as ItemPackInfo;
                // If info is not an ItemPackInfo, nothing is unpacked, but the pack itself is
                // still added.
                if (pack)
                {
                    for (var i = 0; i < pack.items.Length; i++)
                    {
                        container.AddItems(pack.items[i].item, pack.items[i].quantity);
                    }
                }
            }

            return base.Add(quantity, isNew);
        }

    } //! ItemPack
}
