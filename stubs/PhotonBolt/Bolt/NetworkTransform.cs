// Stand-in for Bolt's NetworkTransform: a replicated transform property, bound to the Transform it moves.
using UnityEngine;

namespace Bolt
{
    public class NetworkTransform
    {
        /// <summary>The transform this property replicates; set by IState.SetTransforms.</summary>
        internal Transform Simulate { get; set; }
    }
}
