/*
 * Loads a scene that is stored in an asset bundle. Update polls until AssetManager has the bundle
 * and reports no pending jobs, then starts an additive or single async load through Unity's scene
 * manager and applies the activation choice. A bundle error is recorded instead, and IsDone then
 * ends the operation with a logged error. In memory-loading mode the bundle is unloaded once the
 * scene load has finished.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TalviNix.Assets
{
    public class LoadSceneAssetBundleOperation : LoadSceneOperation
    {
        protected string _assetBundleName;

        protected string _downloadingError;

        private float _loadTime;

        public LoadSceneAssetBundleOperation(string assetbundleName, string sceneName, bool isAdditive, bool activate) : base(sceneName, isAdditive, activate)
        {
            _assetBundleName = assetbundleName;
            _sceneName = sceneName;
            _isAdditive = isAdditive;
            _activate = activate;

            _loadTime = Time.time;
        }

        public override bool Update()
        {
            if (_operation != null)
            {
                // The bundle is unloaded only in memory-loading mode, and only after the scene
                // load has completed.
                if (AssetManager.Instance.loadBundlesFromMemory && _operation.isDone)
                {
                    AssetManager.UnloadAssetBundleSingle(_assetBundleName);
                }

                return !_operation.isDone;
            }

            var bundle = AssetManager.GetLoadedAssetBundle(_assetBundleName);

            // Waiting for AssetManager to have no pending jobs holds the scene load back until
            // other bundle work has settled.
            if (bundle != null && _operation == null && !AssetManager.HasPendingJobs())
            {
                if (bundle.state != AssetBundleState.ERROR)
                {
                    if (_isAdditive)
                    {
                        _operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_sceneName, LoadSceneMode.Additive);
                    }
                    else
                    {
                        _operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_sceneName);
                    }

                    // With activation off, Unity keeps the loaded scene waiting and isDone stays
                    // false until allowSceneActivation becomes true, so IsDone stays false as
                    // well.
                    _operation.allowSceneActivation = _activate;
                }
                else
                {
                    _downloadingError = bundle.error;
                }
            }

            return true;
        }

        public override bool IsDone()
        {
            if (_operation == null && _downloadingError != null)
            {
                Debug.LogError(_downloadingError);
                return true;
            }

            return _operation != null && _operation.isDone;
        }
    }
}
