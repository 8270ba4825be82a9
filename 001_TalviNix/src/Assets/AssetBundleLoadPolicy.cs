/*
 * Reads a JSON policy of path fragments and answers whether a given asset bundle path should be
 * loaded into memory. LoadFromFile builds the policy, then LoadInMemory checks the path against
 * each entry in turn.
 */
using System.IO;
using UnityEngine;

namespace TalviNix.Assets
{
    [System.Serializable]
    public class InMemoryBundle
    {
        public string path;
        public bool Match(string bundlePath)
        {
            // This is a substring match, so an entry of ui matches both bundles/ui and
            // bundles/ui_extra.
            return bundlePath.Contains(path);
        }
    }
    
    [System.Serializable]
    public class AssetBundleLoadPolicy
    {
        public InMemoryBundle[] bundles;

        static public AssetBundleLoadPolicy LoadFromFile(string path)
        {
            // Null means no policy, both when the file is missing and when it is empty.
            if (!File.Exists(path))
                return null;
            
            string content = File.ReadAllText(path);
            if (!string.IsNullOrEmpty(content))
            {
                return JsonUtility.FromJson<AssetBundleLoadPolicy>(content);
            }

            return null;
        }

        public bool LoadInMemory(string bundlePath)
        {
            foreach (InMemoryBundle b in bundles)
            {
                if (b.Match(bundlePath))
                    return true;
            }

            return false;
        }
    }
}
