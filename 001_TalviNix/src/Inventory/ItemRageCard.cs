/*
 * A rage card item that sets its god's level when it is added as new.
 */
namespace TalviNix.Inventory
{
    using TalviNix.Progression;


    //! Defines an item of type Rage, used to power gadgets
    public class ItemRageCard : Item
    {
        public override int Add(int quantity, bool isNew)
        {
            if (isNew)
            {
                var rageCardInfo = this.info as RageCardInfo;
                if (rageCardInfo != null)
                {
                    // Runs only for new adds and only when info is a RageCardInfo; the level is
                    // set, not increased.
                    GameManagers.Progression.Gods.SetLevel(rageCardInfo.god, rageCardInfo.godLevel);
                }
            }
			return base.Add(quantity, isNew);
		}

		public override void Use(Item targetItem)
		{
		}
	}
}
