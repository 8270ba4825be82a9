/*
 * Runs scene loads one after another. Each request becomes a command appended to a singly linked
 * list whose head is the active command. One coroutine walks the list: it waits for AssetManager
 * to be ready with no unloading jobs, starts the load, waits for it to finish, runs the completion
 * action and moves to the next command. A request for a scene that is already loaded is ignored. A
 * repeat request for a queued scene updates that command instead of adding another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TalviNix.Assets
{
    public class SceneManager : MonoBehaviour
    {
        public List<string> gameScenes;
        private SceneLoadCommand _activeCommand;
        private Coroutine _loadingRoutine;

        public static SceneManager Instance { get; private set; }

        public bool LoadingInProgress
        {
            get { return _activeCommand != null; }
        }

        private void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            _activeCommand = null;
            _loadingRoutine = null;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public bool HasGameMap(string name)
        {
            // Find returns null when nothing matches, so a null or empty name always returns
            // false.
            return !string.IsNullOrEmpty(gameScenes.Find(m => m == name));
        }

        public void LoadScene(string name, bool activate = true, bool single = true, Action loadCompletedAction = null)
        {
            Debug.LogWarningFormat("[SceneManager] Loading scene async {0}", name);
            _LoadScene(name, activate, single, loadCompletedAction);
        }

        /// <summary>
        /// Works like LoadScene with activation forced on. For a scene already queued, this
        /// activates its running load or marks it for activation.
        /// </summary>
        public void ActivateScene(string name, bool single = true, Action loadCompletedAction = null)
        {
            Debug.LogWarningFormat("[SceneManager] Activating scene {0}", name);
            _LoadScene(name, true, single, loadCompletedAction);
        }

        private SceneLoadCommand _FindScene(string name)
        {
            SceneLoadCommand activeCommand = _activeCommand;
            while (activeCommand != null)
            {
                if (activeCommand.name == name)
                {
                    return activeCommand;
                }

                activeCommand = activeCommand.nextCommand;
            }

            return null;
        }

        private void _AddSceneLoadCommand(SceneLoadCommand loadCommand)
        {
            if (_activeCommand == null)
            {
                _activeCommand = loadCommand;
                return;
            }

            SceneLoadCommand activeCommand = _activeCommand;
            while (activeCommand.nextCommand != null)
            {
                activeCommand = activeCommand.nextCommand;
            }

            activeCommand.nextCommand = loadCommand;
        }

        private void _LoadScene(string name, bool activate, bool single, Action completedAction)
        {
            if (UnityEngine.SceneManagement.SceneManager.GetSceneByName(name).isLoaded)
            {
                Debug.LogWarningFormat("[SceneManager] Ignoring scene load for {0} (already loaded)", name);
                return;
            }

            // A queued scene keeps its single flag and its place in the queue. Only its completion
            // action is replaced, which drops the previous one, and its activation is updated.
            SceneLoadCommand command = _FindScene(name);
            if (command != null)
            {
                command.loadCompletedAction = completedAction;
                // If the load has already started, this requests activation whatever value is
                // passed.
                command.SetActive(activate);
                return;
            }

            command = new SceneLoadCommand()
            {
                name = name,
                single = single,
                activate = activate,
                loadCompletedAction = completedAction
            };
            _AddSceneLoadCommand(command);

            // Only one coroutine runs at a time. It clears _loadingRoutine when the queue empties,
            // so the next request starts a new one.
            if (_loadingRoutine == null)
            {
                _loadingRoutine = StartCoroutine(_RunLoadCommands());
            }
        }

        private IEnumerator _RunLoadCommands()
        {
            while (_activeCommand != null)
            {
                // Loading waits until AssetManager is ready and no bundle unloading is underway.
                yield return new WaitUntil(() => AssetManager.Ready && !AssetManager.HasUnloadingJobs());
                // A command that is not single is loaded additively.
                _activeCommand.loadingOperation =
                    AssetManager.LoadSceneAsync(_activeCommand.name, !_activeCommand.single, _activeCommand.activate);

                // For a bundle scene loaded without activation, IsDone stays false until
                // activation is allowed, so later commands wait behind it.
                yield return new WaitUntil(() => _activeCommand.loadingOperation.IsDone());
                _activeCommand.loadCompletedAction?.Invoke();
                // LoadingInProgress stays true until the last command is removed here.
                _activeCommand = _activeCommand.nextCommand;
            }

            _loadingRoutine = null;
        }

        private class SceneLoadCommand
        {
            public string name;
            public bool activate;
            public bool single;
            public Action loadCompletedAction;
            public LoadSceneOperation loadingOperation;
            public SceneLoadCommand nextCommand = null;

            /// <summary>
            /// Before the load starts, only the flag is stored. Once the load has started,
            /// activation is requested on the operation and the argument is ignored.
            /// </summary>
            public void SetActive(bool active)
            {
                if (loadingOperation != null)
                {
                    loadingOperation.ActivateScene();
                }
                else
                {
                    activate = active;
                }
            }
        }
    }
}
