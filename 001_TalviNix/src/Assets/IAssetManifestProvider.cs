/*
 * Declares one method through which an implementer registers its asset manifests.
 */
using UnityEngine;

namespace TalviNix.Assets
{
    public interface IAssetManifestProvider
    {
        void RegisterManifests();
    }
}
