/*
 * Holds the state of one bundle load in flight: the raw bytes, the Unity create request reading
 * them, and the reference that receives the result.
 */
using UnityEngine;

namespace TalviNix.Assets
{
    public class AssetBundleLoadingJob
    {
        public byte[] data;
        public AssetBundleCreateRequest download;

        public AssetBundleReference reference;
        
        public AssetBundleLoadingJob() {}

        public AssetBundleLoadingJob(AssetBundleCreateRequest download, ref byte[] data)
        {
            // Keeps a reference to the caller's array, not a copy.
            this.data = data;
            this.download = download;
        }
    }
}
