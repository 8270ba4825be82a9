/*
 * Component carrying a scene's asset manifest section, exposed by MapManager on the same object.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    public class SceneAssets : MonoBehaviour
    {
        public AssetManifestSection manifests;
    }
}
