namespace TalviNix.Assets
{
    /// <summary>
    /// Loads the bundles' manifest asset and, once it is in, hands it to the AssetManager, which
    /// counts as ready from then on.
    /// </summary>
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName, System.Type type)
            : base(bundleName, assetName, type)
        {
        }

        public override bool Update()
        {
            base.Update();

            if (_request != null && _request.isDone)
            {
                AssetManager.AssetBundleManifestObject = GetAsset<UnityEngine.AssetBundleManifest>();
                return false;
            }

            // A bundle that failed to load ends the operation without a manifest.
            return _downloadingError == null;
        }
    }
}
