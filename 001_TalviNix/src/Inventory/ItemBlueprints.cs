/*
 * Blueprint items turn a cost and a set of parts into a result item inside their container. Use
 * checks the info's CanBeUsed, and only a successful add of the result consumes the cost, the
 * parts and, when flagged, the blueprint itself. Auto-constructing blueprints subscribe to their
 * parts' info types on the first Add, so adding such a part retries production.
 */
using System.Collections.Generic;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix.Inventory
{
    public class Blueprint : Item
    {
        private bool _initialized = false;
        
        /// <summary>
        /// Subscription happens once, on the first Add; the container has already set
        /// item.container before calling Add, so the container is reachable here.
        /// </summary>
        public override int Add(int quantity, bool isNew)
        {
            if (!_initialized)
            {
                // Audit Mutual Parts
                BlueprintInfo bpInfo = info as BlueprintInfo;
                
                if (bpInfo.autoConstruct)
                {
                    for (int i = 0; i < bpInfo.parts.Length; i++)
                    {
                        // Callbacks are keyed by the part info's exact type, so any added item
                        // whose info has that type triggers Use, not only this specific part.
                        container.AddItemCallbacks(bpInfo.parts[i].item.GetType(), _OnPartItemAdded, null);
                    }
                }
                    
                _initialized = true;
            }

            return base.Add(quantity, isNew);
        }

        public override int Remove(int quantity)
        {
            return base.Remove(quantity);
        }

        public override void Use(Item targetItem = null)
        {
            BlueprintInfo bpInfo = info as BlueprintInfo;

            if (bpInfo.CanBeUsed(container))
                _Produce(bpInfo);
        }

        private void _Produce(BlueprintInfo bpInfo)
        {
            // AddItems returns 0 when the result is unique and already owned, and then nothing is
            // consumed.
            if (container.AddItems(bpInfo.result, bpInfo.quantity) != 0)
            {
                container.RemoveItems(bpInfo.cost.item, bpInfo.GetCostQuantity(container));
                
                for (int i = 0; i < bpInfo.parts.Length; i++)
                    container.RemoveItems(bpInfo.parts[i].item, bpInfo.parts[i].quantity);

                if (_initialized)
                {
                    if (bpInfo.result.unique || bpInfo.consumeOnUse)
                        container.RemoveItems(info, 1);
                }
            }
        }

        private void _OnPartItemAdded(Item item, int quantity)
        {
            Use();
        }
    }

    public class BlueprintItemCosmetic : Blueprint
    {
        
    }

    public class BlueprintVarCost : Blueprint
    {
        
    }
}
