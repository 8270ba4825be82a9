/*
 * Empty asset node type; Brain keeps a list of these.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix.AI
{
    public class Decision : AssetNode
    {
    }
}
