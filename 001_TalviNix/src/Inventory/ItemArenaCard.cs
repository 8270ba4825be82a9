namespace TalviNix.Inventory
{
    public class ItemArenaCard : Item
    {
        public override void Use(Item targetItem)
        {
        }
    }
}
