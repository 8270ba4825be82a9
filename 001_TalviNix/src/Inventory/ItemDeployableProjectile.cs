/*
 * A subtype of the deployable item that adds no members of its own.
 */
namespace TalviNix.Inventory
{
    using UnityEngine;

    public class ItemDeployableProjectile : ItemDeployable
    {
    }
}
