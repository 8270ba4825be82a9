/*
 * In-game developer console. Methods carrying ConsoleCmd are collected by reflection into
 * name-keyed tables, either from all loaded assemblies on a background thread started in Start, or
 * from one object given to RegisterProvider. Typed input is split on spaces: the first token
 * selects a command, and the remaining tokens are converted to its parameter types and passed to a
 * static invocation. Unity log messages are captured, coloured by severity and kept in a window of
 * recent lines. The backquote key shows or hides the canvas, freezing the top menu while open and
 * restoring the earlier UI selection on close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using  TalviNix.UI;

namespace TalviNix.DevCon
{
    /// <summary>
    /// Marker with no members: only its presence on a method matters, tested through IsDefined.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ConsoleCmd : Attribute
    {
    }

    public class DevConsole : MonoBehaviour
    {
        /// <summary>
        /// Size of the visible line window. It is also used as the queue's initial capacity.
        /// </summary>
        public int maxLines = 5;

        [Header("UI Components")]
        public Canvas consoleCanvas;
        public ScrollRect scroll;
        public Text consoleText;
        public Text inputText;
        public InputField consoleInput;

        /// <summary>
        /// Keyed by method name only, so two commands with the same name on different types
        /// collide; a registered provider's command replaces any earlier one of that name, so the
        /// running mode's EndGame is the one typed.
        /// </summary>
        private Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        /// <summary>
        /// Parameter lists cached under the same names as _methods; entries are added and removed
        /// together with it.
        /// </summary>
        private  Dictionary<string, ParameterInfo[]> _methodParameters = new Dictionary<string, ParameterInfo[]>();

        /// <summary>
        /// Set by the scanning thread while it runs; Update reads it to block toggling until the
        /// scan is done.
        /// </summary>
        private bool _threadRunning = false;
        private Thread _thread;
        /// <summary>
        /// UI selection at the moment the console opened, put back when it closes.
        /// </summary>
        private GameObject _currentEventSelection;

        private int _linesCount;
        private Queue<string> _consoleLinesQueue;

        public static DevConsole Instance { get; private set; }

        public void RegisterProvider(UnityEngine.Object provider)
        {
            _AddMethods(provider);
        }

        public void UnregisterProvider(UnityEngine.Object provider)
        {
            _RemoveMethods(provider);
        }

        private void Awake()
        {
            // A second console returns here, so Instance keeps pointing at the first one.
            if (Instance != null)
            {
                return;
            }
            DontDestroyOnLoad(gameObject);
            Instance = this;
            _consoleLinesQueue = new Queue<string>(maxLines);
        }

        private void Start()
        {
            consoleCanvas.gameObject.SetActive(false);
            // The console's own static commands are registered before the scan starts, and the
            // scan skips names already present, so these entries stay.
            RegisterProvider(this);
            consoleInput.onEndEdit.AddListener(_ParseCommand);
            Application.logMessageReceived += _HandleLog;
            // The assembly-wide scan runs off the main thread; _AddMethods takes a lock on
            // _methods around its writes.
            _thread = new Thread(_LoadMethods);
            _thread.Start();
        }

        private void Update()
        {
            // While the scan thread is running, the backquote key is ignored.
            if (!_threadRunning && UnityEngine.Input.GetKeyDown(KeyCode.BackQuote))
            {
                _ToggleVisibility();
            }
        }

        private void _LoadMethods()
        {
            _threadRunning = true;
            _AddMethods(null);
            _threadRunning = false;
        }

        void _AddMethods(UnityEngine.Object obj)
        {
            IEnumerable<MethodInfo> genericMethodsInfo;
            if(obj != null)
            {
                genericMethodsInfo = _GetObjectMethodsWith<ConsoleCmd>(obj);
            }
            else 
            {
                genericMethodsInfo = _GetMethodsWith<ConsoleCmd>();
            }
            
            // Both dictionaries are written under the one lock on _methods.
            lock (_methods)
            foreach (MethodInfo m in genericMethodsInfo)
            {
                // The scan skips names already taken; a provider's own commands replace them.
                if (obj != null || !_methods.ContainsKey(m.Name))
                {
                    _methods[m.Name] = m;
                    _methodParameters[m.Name] = m.GetParameters();
                }
            }
        }

        void _RemoveMethods(UnityEngine.Object obj)
        {
            IEnumerable<MethodInfo> genericMethodsInfo;
            if (obj != null)
            {
                genericMethodsInfo = _GetObjectMethodsWith<ConsoleCmd>(obj);
            }
            else
            {
                genericMethodsInfo = _GetMethodsWith<ConsoleCmd>();
            }

            lock (_methods)
            foreach (MethodInfo m in genericMethodsInfo)
            {
                // Removal is by name alone, so a same-named command that came from another type is
                // removed too.
                _methods.Remove(m.Name);
                _methodParameters.Remove(m.Name);
            }
        }

        /// <summary>
        /// GetMethods() without flags returns the public instance and static methods of the runtime
        /// type, inherited ones included; inherit is passed on to IsDefined.
        /// </summary>
        public static IEnumerable<MethodInfo> _GetObjectMethodsWith<TAttribute>(UnityEngine.Object obj, bool inherit = true) where TAttribute : Attribute
        {
            return from methods in obj.GetType().GetMethods()
                   where methods.IsDefined(typeof(TAttribute), inherit)
                   select methods;
        }

        public static IEnumerable<MethodInfo> _GetMethodsWith<TAttribute>(bool inherit = true) where TAttribute : Attribute
        {
            // Walks every public method of every type in every loaded assembly, which is why Start
            // runs it on a separate thread.
            return from assemblies in AppDomain.CurrentDomain.GetAssemblies()
                   from types in assemblies.GetTypes()
                   from methods in types.GetMethods()
                   where methods.IsDefined(typeof(TAttribute), inherit)
                   select methods;
        }

        private void _HandleLog(string logMessage, string stackTrace, LogType type)
        {

            string tColor1 = "";
            string tColor2 = "";

            // Errors and exceptions are wrapped in red rich-text tags and warnings in yellow;
            // other types stay plain. For example, a warning "x" becomes "[Warning] x" inside
            // yellow tags.
            if (type == LogType.Error || type == LogType.Exception)
            {
                tColor1 = "<color=\"red\">";
                tColor2 = "</Color>";
            }
            if (type == LogType.Warning)
            {
                tColor1 = "<color=\"yellow\">";
                tColor2 = "</Color>";
            }

            string newLogMessage = $"{tColor1}[{type.ToString()}] {logMessage}{tColor2}";

            _AddMessageToConsole(newLogMessage);
        }

        void _AddMessageToConsole(string msg)
        {
            string newMsg = msg + "\n";

            _consoleLinesQueue.Enqueue(newMsg);
            _linesCount++;
            // Once the count reaches maxLines, the oldest line is dropped and text rebuilt from
            // the queue; before that, text is appended to avoid a rebuild. Only Clear resets
            // _linesCount, so after the limit every message takes the rebuild path.
            if (_linesCount >= maxLines)
            {
                // With maxLines 5, the first four messages are appended. The fifth raises the
                // count to 5 and drops the oldest, and from then on the text holds four lines.
                _consoleLinesQueue.Dequeue();
                consoleText.text = String.Join("", _consoleLinesQueue.ToArray());
            }
            else
            {
                consoleText.text += newMsg;
            }
        }

        void _ToggleVisibility()
        {
            consoleCanvas.gameObject.SetActive(!consoleCanvas.gameObject.activeInHierarchy);
            if (consoleCanvas.gameObject.activeInHierarchy)
            {
                if(MenuManager.Instance)
                {
                    MenuManager.Instance.FreezeTopMenu();
                }
                
                // Stored so that closing the console can give focus back to whatever was selected
                // before.
                _currentEventSelection = EventSystem.current.currentSelectedGameObject;
                consoleInput.text = "";
                consoleInput.ActivateInputField();
            }
            else
            {
                if(MenuManager.Instance)
                {
                    MenuManager.Instance.UnfreezeTopMenu();
                }
                EventSystem.current.SetSelectedGameObject(_currentEventSelection);
            }
        }

        void _ParseCommand(string commandStr)
        {
            // An empty line splits into one empty token, which matches no command name, so it ends
            // at the Unknown command warning.
            string[] tokens = commandStr.Split(' ');

            if (tokens.Length < 1)
                return;

            object selectedObj = null;

            string methodStr = tokens[0];

            if (_methods.ContainsKey(methodStr))
            {
                int startIndex = 0;
                MethodInfo method = _methods[methodStr];

                // Only static commands are run. startIndex 1 skips the command token so that
                // arguments start at tokens[1].
                if (method.IsStatic)
                {
                    startIndex = 1;
                }
                else
                {
                    Debug.LogWarning("Console: non-static methods are not supported yet.");
                    return;
                }

                if (!_methodParameters.ContainsKey(methodStr))
                {
                    return;
                }
                
                ParameterInfo[] paramsInfo = _methodParameters[methodStr];
                object[] param = new object[paramsInfo.Length];

                // The argument count must match exactly. For example, "TriggerAchiev abc" has 2
                // tokens, which equals 1 + 1 parameter and passes; "TriggerAchiev" alone prints
                // the usage line.
                if (tokens.Length != startIndex + paramsInfo.Length)
                {
                    string usageStr = "Command usage: " + methodStr + " ";

                    for (int i = 0; i < paramsInfo.Length; i++)
                    {
                        usageStr += string.Format(" {0} ({1})  ", paramsInfo[i].Name, paramsInfo[i].ParameterType);
                    }

                    Debug.LogWarning(usageStr);

                    return;
                }

                bool conversionGood = true;

                for (int i = 0; i < paramsInfo.Length; i++)
                {
                    ParameterInfo p = paramsInfo[i];
                    string arg = tokens[startIndex + i];
                    object result = null;

                    try
                    {
                        // Enums are parsed from their member name or a number. Other types go
                        // through Convert.ChangeType, so "3" becomes 3 for an int parameter. A
                        // failed conversion logs the exception, leaves result null and stops the
                        // loop at the break below.
                        if (p.ParameterType.IsEnum)
                        {
                            result = Enum.Parse(p.ParameterType, arg);
                        }
                        else
                        {
                            result = Convert.ChangeType(arg, p.ParameterType);
                        }
                    }
                    catch (Exception e)
                    {
                        conversionGood = false;
                        Debug.LogError(e.Message);
                    }

                    if (result != null)
                    {
                        param[i] = result;
                    }
                    else
                    {
                        Debug.LogErrorFormat("Console: argument conversion error for {0}", arg);
                        break;
                    }
                }

                if (conversionGood)
                {
                    // selectedObj stays null, which is the target a static method invocation
                    // takes.
                    method.Invoke(selectedObj, param);
                }
            }
            else
            {
                Debug.LogWarning("Unknown command!");
            }
        }

        [ConsoleCmd]
        public static void Quit()
        {
            // In the editor this command does nothing.
            if (!Application.isEditor)
            {
                Application.Quit();
            }
        }

        [ConsoleCmd]
        public static void ResetAchiev()
        {
            GameManagers.Platform.Achievements.ResetAchievements();
        }

        [ConsoleCmd]
        public static void TriggerAchiev(string id)
        {
            GameManagers.Platform.Achievements.Trigger(id);
        }


        [ConsoleCmd]
        public static void Commands()
        {
            // Each line goes out through Debug.Log, so _HandleLog echoes it into the console text.
            foreach (KeyValuePair<string, MethodInfo> method in Instance._methods)
            {
                string commandInfo = method.Key + " ";
                ParameterInfo[] paramsInfo = Instance._methodParameters[method.Key];
                for (int i = 0; i < paramsInfo.Length; i++)
                {
                    commandInfo += string.Format(" {0} ({1})  ", paramsInfo[i].Name, paramsInfo[i].ParameterType);
                }
                Debug.Log(commandInfo);
            }
        }

        [ConsoleCmd]
        public static void Clear()
        {
            // Resetting both the queue and _linesCount lets new messages use the append path
            // again.
            Instance._consoleLinesQueue.Clear();
            Instance._linesCount = 0;
            Debug.ClearDeveloperConsole();
            Instance.consoleText.text = "";
        }


    }
}
