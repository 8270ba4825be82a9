// Stand-in for Unity's UnityEngine.AssetBundle and its requests: serves the bundles the host registered by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        internal static readonly Dictionary<string, Object[]> _registered = new Dictionary<string, Object[]>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<AssetBundle> _loaded = new List<AssetBundle>();
        internal const string BytesPrefix = "AssetBundle:";

        private readonly Object[] _assets;

        private AssetBundle(string bundleName, Object[] assets)
        {
            name = bundleName;
            _assets = assets;
        }

        /// <summary>A bundle file names a registered bundle by its file name.</summary>
        public static AssetBundle LoadFromFile(string path) => Open(path == null ? null : Path.GetFileName(path));
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => Request(LoadFromFile(path));
        /// <summary>Bundle bytes name a registered bundle (see Hosting.Host.AssetBundleBytes).</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null) return null;
            string text = Encoding.UTF8.GetString(binary);
            return text.StartsWith(BytesPrefix, StringComparison.Ordinal) ? Open(text.Substring(BytesPrefix.Length)) : null;
        }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => Request(LoadFromMemory(binary));

        private static AssetBundle Open(string bundleName)
        {
            if (bundleName == null || !_registered.TryGetValue(bundleName, out Object[] assets))
            {
                Debug.LogError("Unable to open archive file: " + bundleName);
                return null;
            }
            foreach (AssetBundle b in _loaded)
            {
                if (string.Equals(b.name, bundleName, StringComparison.OrdinalIgnoreCase))
                {
                    Debug.LogError("The AssetBundle '" + bundleName + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
            }
            var bundle = new AssetBundle(bundleName, assets);
            _loaded.Add(bundle);
            return bundle;
        }
        private static AssetBundleCreateRequest Request(AssetBundle bundle)
        {
            var r = new AssetBundleCreateRequest { _bundle = bundle };
            Engine.CompleteNextFrame(r);
            return r;
        }

        private Object Find(string assetName, Type type)
        {
            if (assetName == null) return null;
            string shortName = Path.GetFileNameWithoutExtension(assetName);
            foreach (Object o in _assets)
            {
                if (o != null && type.IsInstanceOfType(o) &&
                    (string.Equals(o.name, assetName, StringComparison.OrdinalIgnoreCase) || string.Equals(o.name, shortName, StringComparison.OrdinalIgnoreCase)))
                    return o;
            }
            return null;
        }
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            Object asset = Find(name, type);
            var r = new AssetBundleRequest { _asset = asset };
            Engine.CompleteNextFrame(r);
            return r;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            _loaded.Remove(this);
            _destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle _bundle;
        public AssetBundle assetBundle => _bundle;
    }

    public class AssetBundleRequest : ResourceRequest
    {
        public new Object asset => _asset;
    }

    /// <summary>Names the bundles and their dependencies (the host builds one with Hosting.Host.MakeAssetBundleManifest).</summary>
    public sealed class AssetBundleManifest : Object
    {
        internal readonly Dictionary<string, string[]> _dependencies = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        internal AssetBundleManifest() { name = "AssetBundleManifest"; }
        public string[] GetAllAssetBundlesWithVariant()
            => new List<string>(_dependencies.Keys).FindAll(n => n.IndexOf('.') >= 0).ToArray();
        public string[] GetDirectDependencies(string assetBundleName)
            => _dependencies.TryGetValue(assetBundleName, out string[] d) ? (string[])d.Clone() : new string[0];
    }
}
