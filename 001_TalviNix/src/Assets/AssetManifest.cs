/*
 * Base ScriptableObject for manifests; subclasses override Register, which does nothing here.
 */
using UnityEngine;

namespace TalviNix.Assets
{
    public class AssetManifest : ScriptableObject
    {
        public virtual void Register()
        {
        }
    }
}
