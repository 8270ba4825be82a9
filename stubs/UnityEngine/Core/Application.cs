// Stand-in for Unity's UnityEngine.Application: a player build on this machine; Quit ends the host's frame loop; log
// messages reach logMessageReceivedThreaded from any thread and logMessageReceived on the main thread only.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum ThreadPriority
    {
        Low = 0,
        Normal = 2,
        High = 4
    }

    public static class Application
    {
        internal static string _persistentDataPath = "";

        /// <summary>The thread that booted the engine and runs its frames.</summary>
        private static int _mainThread;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void Reset(string persistentDataPath)
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            _persistentDataPath = persistentDataPath;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            _mainThread = Environment.CurrentManagedThreadId;
            Directory.CreateDirectory(persistentDataPath);
            backgroundLoadingPriority = ThreadPriority.Normal;
        }

        [ThreadStatic] private static bool _inLogHandler;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (_inLogHandler) return;
            _inLogHandler = true;
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                if (Environment.CurrentManagedThreadId == _mainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception)
            {
                // A failing log handler is dropped silently, as logging it would call it again.
            }
            finally
            {
                _inLogHandler = false;
            }
        }

        public static bool isEditor => false;
        public static string persistentDataPath => _persistentDataPath;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string version => "1.0";
        /// <summary>The network here is this machine's (the Bolt stand-in serves it in this process): a local network, until
        /// the host takes it away (the setter is host-facing, not Unity API: NotReachable, then back).</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>Asks the host to end the frame loop after this frame.</summary>
        public static void Quit() => Engine.RequestQuit(0);

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public enum SystemLanguage
    {
        English = 10
    }
}
