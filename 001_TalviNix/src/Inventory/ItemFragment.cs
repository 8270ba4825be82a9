/*
 * An inventory item subtype with no members beyond those of Item.
 */
namespace TalviNix.Inventory
{
    public class ItemFragment : Item
    {
    } //! ItemFragment
}
