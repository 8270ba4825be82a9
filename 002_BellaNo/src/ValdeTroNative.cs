using System;
using System.Runtime.InteropServices;

namespace BellaNo
{
    public class ValdeTroNative
    {
        /// <summary>
        /// Resolved by the runtime at first call; if missing, the first call throws
        /// DllNotFoundException.
        /// </summary>
        const string DllFilePath = "valdetro64";

        /// <returns>library version</returns>
        [DllImport(DllFilePath, EntryPoint = "valdetro_getLibraryVersion", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long GetLibraryVersion(byte[] buffer, uint bufferSize);
        /// <summary>
        ///     Initialize library.
        /// </summary>
        /// <param name="isDevelopment">
        ///     True for development mode.
        /// </param>
        [DllImport(DllFilePath, EntryPoint = "valdetro_init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long Init(bool isDevelopment);
        /// <summary>
        ///     Calling Shutdown is required to cleanup any resources used by  the API. Once Shutdown as called, no other API
        ///     functions may be called
        /// </summary>
        [DllImport(DllFilePath, EntryPoint = "valdetro_shutdown", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long Shutdown();
        /// <summary>
        ///     This is the single entry point for event handling: call on each draw
        /// </summary>
        [DllImport(DllFilePath, EntryPoint = "valdetro_notifyListeners", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void OnUpdate();
        /// <summary>
        ///     Begin new game session and get its session key
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="bufferSize"></param>
        /// <returns>Count of filled chars</returns>
        [DllImport(DllFilePath, EntryPoint = "valdetro_beginGameSession", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long BeginGameSession(byte[] buffer, uint bufferSize);
        /// <summary>
        ///     End active game session
        /// </summary>
        [DllImport(DllFilePath, EntryPoint = "valdetro_endGameSession", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long EndGameSession();
        /// <returns>app id</returns>
        [DllImport(DllFilePath, EntryPoint = "valdetro_getAppId", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long GetAppId(out ulong appId);
        /// <returns>id of current user</returns>
        [DllImport(DllFilePath, EntryPoint = "valdetro_getUserId", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long GetUserId(out ulong userId);
        /// <param name="buffer"></param>
        /// <param name="bufferSize"></param>
        /// <returns>nickname of current user</returns>
        [DllImport(DllFilePath, EntryPoint = "valdetro_getUserNickname", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long GetUserNickname(byte[] buffer, uint bufferSize);

        /// <summary>
        ///     Terminate webview.
        /// </summary>
        [DllImport(DllFilePath, EntryPoint = "valdetro_closeContext", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Terminate();

        /// <summary>
        ///     Open overlay
        /// </summary>
        /// <param name="url">buffer with underlying url</param>
        [DllImport(DllFilePath, EntryPoint = "valdetro_openOverlay", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long OpenOverlay(byte[] url);
        /// <summary>
        ///     Remove event listener
        /// </summary>
        /// <param name="eventTypeCallback">listener to be removed</param>
        [DllImport(DllFilePath, EntryPoint = "valdetro_removeListener", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long RemoveListener(IntPtr eventTypeCallback);
        /// <summary>
        ///     Add event listener to subscribe to
        /// </summary>
        /// <param name="eventType">event of type valdetro::EventType</param>
        /// <param name="eventTypeCallback">
        ///     Callback for particular event.
        ///     Since listeners could be called from different threads you should use only non block data: so you need to
        ///     save off data for further processing in your event loop
        ///     Data will be released out right after callback exit
        /// </param>
        [DllImport(DllFilePath, EntryPoint = "valdetro_addListener", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long AddListener(EventType eventType, IntPtr eventTypeCallback);
    }
}
