/*
 * Scores one input by reading its data source and mapping that value through the RangeCurve
 * function.
 */
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix.AI
{
    public class Consideration : Assets.AssetNode
    {
        public DataFloat data;
        public RangeCurve function;
        public float weight = 1;

        public float GetScore()
        {
            return function.GetValue(data.Get());
        }
    }
}
