namespace TalviNix.Inventory
{
    using UnityEngine;

    //! Defines an item of type Deployable, there are to types: still (mines) and ballistic(grenades)
    public class ItemDeployable : Item
    {
    }
}
