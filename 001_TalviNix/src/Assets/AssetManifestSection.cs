/*
 * A serialized array of manifests that can register every entry or only those of one exact type.
 */
namespace TalviNix.Assets
{
    [System.Serializable]
    public class AssetManifestSection
    {
        /// List of manifests
        public AssetManifest[] list;
        
        /// Registers all assets
        public void RegisterAll()
        {
            // A null list registers nothing.
            if (list != null)
            {
                for (int i = 0; i < list.Length; ++i)
                {
                    list[i].Register();
                }
            }
        }
        
        public void Register<T>() where T : AssetManifest
        {
            if (list != null)
            {
                for (int i = 0; i < list.Length; ++i)
                {
                    // This is an exact type comparison, so a subclass of T does not match and
                    // Register<AssetManifest> picks only plain base manifests.
                    if (list[i].GetType() == typeof(T))
                    {
                        list[i].Register();
                    }
                }
            }
        }
    }
}
