/*
 * Scene loading operations built on Unity's async scene loader. The base class reports progress
 * and allows deferred activation. The resource variant starts the load in its constructor and
 * reports completion through Update and IsDone. Callers poll Update until it returns false, and
 * activate the scene themselves if activation was held back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TalviNix.Assets
{
    public abstract class LoadSceneOperation : LoadOperation
    {
        protected AsyncOperation _operation;
        protected string _sceneName;
        protected bool _isAdditive;
        protected bool _activate;
        
        public string SceneName
        {
            get { return _sceneName; }
        }

        public LoadSceneOperation(string sceneName, bool isAdditive, bool activate)
        {
            _sceneName = sceneName;
            _isAdditive = isAdditive;
            _activate = activate;
        }

        public override float Progress()
        {
            // Progress stays at zero until an operation exists.
            if (_operation != null)
            {
                return _operation.progress;
            }

            return 0.0f;
        }

        public void ActivateScene(string sceneName)
        {
            // The flag is set even when the name does not match, but the running operation is
            // released only for its own scene.
            _activate = true;
            if (_operation != null && sceneName == _sceneName)
            {
                _operation.allowSceneActivation = true;
            }
        }

        public void ActivateScene()
        {
            _activate = true;
            if (_operation != null)
            {
                _operation.allowSceneActivation = true;
            }
        }
    }

    public class LoadSceneResourceOperation : LoadSceneOperation
    {
        public LoadSceneResourceOperation(string sceneName, bool isAdditive, bool activate)
                    : base(sceneName, isAdditive, activate)
        {
            if (isAdditive)
            {
                _operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            }
            else
            {
                _operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
            }

            _sceneName = sceneName;
            if (_operation != null)
            {
                // With activation off, Unity holds the load at 0.9 progress and does not finish
                // until ActivateScene lets it through.
                _operation.allowSceneActivation = activate;
            }
        }

        public override bool Update()
        {
            // Returns true while still loading; a null operation counts as finished so polling
            // stops.
            return _operation == null || !_operation.isDone;
        }

        public override bool IsDone()
        {
            return _operation == null || _operation.isDone;
        }
    }
}
