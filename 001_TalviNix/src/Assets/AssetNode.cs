using UnityEngine;

namespace TalviNix.Assets
{
    /// <summary>
    /// Base ScriptableObject for Consideration, Decision and Brain assets.
    /// </summary>
    public class AssetNode : ScriptableObject
    {
    }
}
