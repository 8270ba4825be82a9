/*
 * Versus match assets adding a team banner prefab and named actor prefab references, each tagged
 * through the EnumFlags attribute with the map modifiers it is included in.
 */
using TalviNix.Assets;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Contains a list of assets for a Hero vs Boss mode
    /// </summary>           
    [CreateAssetMenu(fileName = "VersusMatchAssets", menuName = "TalviNix/Config/Game/VersusMatchAssets")]
    public class VersusMatchAssets : MatchAssets
    {
        [System.Serializable]
        public struct VersusActors
        {            
            public string name;
            public PrefabAssetReference actor;
            [EnumFlags]
            public MapModifiers includedInModifiers;
        }

        [Space]
        public TeamBanner teamBannerPrefab;        
        [Space]
        public VersusActors[] versusActors;
    }
}
