/*
 * Loads a single asset behind one polled interface, in two ways. The simulation variant wraps an
 * object already in hand and reports itself done at once. The full variant waits until
 * AssetManager has the named bundle, then starts an asynchronous load from it, optionally filtered
 * by type. Update returns true while more polling is needed, IsDone reports completion or failure,
 * and GetAsset yields the result once the request has finished.
 */
using System;
using UnityEngine;

namespace TalviNix.Assets
{
    public abstract class AssetBundleLoadAssetOperation : LoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }

    public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
    {
        private UnityEngine.Object _simulatedObject;

        public AssetBundleLoadAssetOperationSimulation(UnityEngine.Object simulatedObject)
        {
            _simulatedObject = simulatedObject;
        }

        /// <summary>
        /// Returns null when the wrapped object is not a T.
        /// </summary>
        public override T GetAsset<T>()
        {
            return _simulatedObject as T;
        }

        public override bool Update()
        {
            return false;
        }

        public override bool IsDone()
        {
            return true;
        }

        public override float Progress()
        {
            return 1;
        }
    }

    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected string _assetBundleName;
        protected string _assetName;
        protected string _downloadingError;
        protected System.Type _type;

        protected AssetBundleRequest _request = null;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, System.Type type)
        {
            _assetBundleName = bundleName;
            _assetName = assetName;
            _type = type;
        }

        /// <summary>
        /// Returns null until the request has finished, and also when the loaded asset is not a T.
        /// </summary>
        public override T GetAsset<T>()
        {
            if (_request != null && _request.isDone)
            {
                return _request.asset as T;
            }

            return null;
        }

        /// <summary>
        /// Until a request exists, each call looks the bundle up again; returning true keeps the
        /// operation polled until the bundle is loaded or has failed.
        /// </summary>
        public override bool Update()
        {
            if (_request != null)
            {
                return !_request.isDone;
            }

            var bundle = AssetManager.GetLoadedAssetBundle(_assetBundleName);
            if (bundle != null)
            {
                if (bundle.state != AssetBundleState.ERROR)
                {
                    if (_type != null)
                    {
                        _request = bundle.bundle.LoadAssetAsync(_assetName, _type);
                    }
                    else
                    {
                        _request = bundle.bundle.LoadAssetAsync(_assetName);
                    }
                }
                else
                {
                    // Records the bundle's error instead of starting a request. Update keeps
                    // returning true in this state, so IsDone is what ends the operation.
                    _downloadingError = bundle.error;
                }
            }

            return true;
        }

        public override bool IsDone()
        {
            // A failed bundle finishes the operation with no asset, and the error is logged on
            // each IsDone call that reaches this branch.
            if (_request == null && _downloadingError != null)
            {
                Debug.LogError(_downloadingError);
                return true;
            }

            return _request != null && _request.isDone;
        }

        public override float Progress()
        {
            // Stays 0 while waiting for the bundle, so the value covers only the asset request
            // itself.
            if (_request != null)
            {
                return _request.progress;
            }

            return 0;
        }
    }
}
