/*
 * A queued request to release the named bundle, with a flag for also unloading unused resources.
 */
namespace TalviNix.Assets
{
    public class AssetBundleUnloadJob
    {
        public string bundleName;
        public bool unloadUnusedResources;
        public AssetBundleUnloadJob(string name, bool unloadResources)
        {
            bundleName = name;
            unloadUnusedResources = unloadResources;
        }
    }
}
