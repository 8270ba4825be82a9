/*
 * Blueprint asset whose cost falls from its full quantity toward a lower one as more of its parts
 * are counted in the container.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
    [CreateAssetMenu(fileName = "BlueprintVarCostInfo", menuName = "TalviNix/Inventory/BlueprintVarCostInfo")]
    public class BlueprintVarCostInfo : BlueprintInfo
    {
        public int lowCostQuantity;
        
        public override Item CreateItem()
        {
            return new BlueprintVarCost(){info = this};
        }

        /// <summary>
        /// Interpolates from cost.quantity toward lowCostQuantity by the share of parts counted:
        /// with a cost of 100, a low cost of 40 and a parts count of 2 against 4 parts, Lerp(100,
        /// 40, 0.5) gives 70.
        /// </summary>
        public override int GetCostQuantity(IItemContainer container)
        {
            float a = (float)_GetPartsCount(container) / parts.Length;
            
            return Mathf.RoundToInt(Mathf.Lerp(cost.quantity, lowCostQuantity, a));
        }
        
        /// <summary>
        /// Parts never block this blueprint; they only lower its cost.
        /// </summary>
        protected override bool _CheckParts(IItemContainer container)
        {
            // We always return true, because there's no VarCost without, at least one part
            return true;
        }
    }
}
