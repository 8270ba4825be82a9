/*
 * A shards definition asset that creates CurrencyShards items bound to itself.
 */
namespace TalviNix.Inventory
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "ShardsInfo", menuName = "TalviNix/Inventory/ShardsInfo")]
    public class ShardsInfo : ItemInfo
    {
        public override Item CreateItem()
        {
            return new CurrencyShards { info = this };
        }
    }
}
