namespace TalviNix.Inventory
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;

    // this is a container defining which items might drop and the probability of them doing
    public class ItemDispatchTable : ScriptableObject
    {
        /// <summary>
        /// 100 always generates, skipping the random roll.
        /// </summary>
        public float probability = 100; //! 1 - 100% chances to generate (most item databases override this)

        public virtual List<DispatchItem> Generate(IItemContainer container, Action<DispatchItem> itemFoundCallback = null)
        {
            // let inner classes do the work
            return null;
        }

        protected virtual bool _CanGenerate()
        {
            // Range(0, 100) on ints gives 0..99, so the roll passes when it is at most the
            // probability; 50 passes for 51 of 100 rolls.
            return probability == 100f || UnityEngine.Random.Range(0, 100) <= probability;
        }
    }
}
