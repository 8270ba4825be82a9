/*
 * Asset node, creatable from the Create menu, that holds a list of Decision nodes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.AI
{
    [CreateAssetMenu(fileName = "Brain", menuName = "TalviNix/AI/Brain")]
    public class Brain : Assets.AssetNode
    {
        public List<Decision> decisions;
    }
}
