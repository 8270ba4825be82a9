/*
 * Serializable reference to an asset by package and name, loaded lazily. Load either calls back at
 * once with the cached object or queues the callback behind one AssetManager load. When that load
 * completes, it caches the object and fires all queued callbacks together. Get returns the cached
 * object cast to T, and Unload drops the cache and releases the package's bundle.
 */
using System;
using UnityEngine;

namespace TalviNix.Assets
{
    [Serializable]
    public class PackedAssetName
    {
        public string name;
        public string package;
    }

    [Serializable]
    public class PackedAsset
    {
        public PackedAssetName asset;

        public bool IsLoaded
        {
            get { return _assetObject != null; }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(asset.name) || string.IsNullOrEmpty(asset.package); }
        }

        public bool Preload { get; set; }

        private UnityEngine.Object _assetObject;
        private AssetBundleLoadAssetOperation _assetLoadOp;
        private Action<UnityEngine.Object> _loadedCallback;

        public void Load(Action<UnityEngine.Object> loadedCallback, Type type)
        {
            if (_assetObject != null)
            {
                loadedCallback(_assetObject);
                return;
            }

            _loadedCallback += loadedCallback;
            // Only the first call starts a load; later calls wait on the op already in flight.
            if (_assetLoadOp == null)
                _assetLoadOp = AssetManager.LoadAssetAsync(asset.package, asset.name, type, _AssetLoaded);
        }

        /// <summary>
        /// Only the cached object is cleared. A load still in flight keeps its callbacks and caches
        /// the object again when it completes.
        /// </summary>
        public void Unload()
        {
            _assetObject = null;
            AssetManager.UnloadAssetBundle(asset.package);
        }

        private void _AssetLoaded()
        {
            // Clearing the operation lets a later Load, for example after Unload, start a new one.
            _assetObject = _assetLoadOp.GetAsset<UnityEngine.Object>();
            _assetLoadOp = null;
            if (_loadedCallback != null)
            {
                _loadedCallback(_assetObject);
            }

            // Clearing the delegate after it fires means each queued callback runs once.
            _loadedCallback = null;
        }

        public T Get<T>()
            where T : UnityEngine.Object
        {
            if (_assetObject != null)
            {
                return _assetObject as T;
            }

            return null;
        }
    }
}
