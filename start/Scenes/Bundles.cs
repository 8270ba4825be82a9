using System.Collections.Generic;
using System.IO;
using UnityEngine.Hosting;
using Object = UnityEngine.Object;

namespace TalviNix.Start
{
    /// <summary>
    /// The asset bundles the game's AssetManager loads (it uses bundles, as the built game does, see components.json):
    /// each scene in its own bundle (the AssetManager's "scenes/" prefix and the scene's name in lower case), the
    /// packages the game loads by PackedAsset (a mode's managers, its match assets), and the manifest naming them.
    /// A bundle file is found by the last part of the bundle's name.
    /// </summary>
    public static class Bundles
    {
        public const string ManifestBundle = "StreamingAssets";
        public const string ScenePrefix = "scenes/";

        private static readonly Dictionary<string, string[]> _bundles = new Dictionary<string, string[]>();

        /// <summary>A bundle holding these assets (found by their names).</summary>
        public static void Add(string bundleName, params Object[] assets)
        {
            Host.RegisterAssetBundle(Path.GetFileName(bundleName), assets);
            _bundles[bundleName] = new string[0];
        }

        /// <summary>The bundle a scene of that name loads from.</summary>
        public static void Scene(string sceneName) => Add(ScenePrefix + sceneName.ToLowerInvariant());

        /// <summary>The manifest bundle the AssetManager reads first, naming every bundle added so far.</summary>
        public static void RegisterManifest()
        {
            Host.RegisterAssetBundle(ManifestBundle, Host.MakeAssetBundleManifest(_bundles));
        }
    }
}
