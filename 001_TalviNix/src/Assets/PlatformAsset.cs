/*
 * Asset-menu ScriptableObject that holds one reference to any Unity object.
 */
using UnityEngine;

namespace TalviNix.Assets
{
    [CreateAssetMenu(fileName = "PlatformAsset", menuName = "TalviNix/Assets/PlatformAsset")]
    public class PlatformAsset : ScriptableObject
    {
        public Object @object;
    }
}
