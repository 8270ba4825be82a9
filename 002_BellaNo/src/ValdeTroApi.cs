using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace BellaNo
{
    [DisallowMultipleComponent]
    public class ValdeTroApi : MonoBehaviour
    {
        private const bool EnableCallbacks = true;
        private static ValdeTroApi _instance;
        
        // Keep a reference to prevent garbage collection, since the native library will use it
        private ValdeTroEventHandler _invoiceStatusChangedTunneling;
        private ValdeTroEventHandler _overlayStatusChangedTunneling;

        public delegate void InvoiceStatusEventHandler(Uuid64 orderId, bool isSuccessful);

        public delegate void OverlayStatusEventHandler(bool isVisible);

        /// <summary>
        ///     Event handler for native event handling
        /// </summary>
        /// <param name="dataStruct">Ptr to memory of the typeName</param>
        public delegate void ValdeTroEventHandler(IntPtr dataStruct);

        /// <summary>
        ///     UI is initialized
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        ///     current session
        /// </summary>
        public string SessionKey { get; private set; }

        /// <summary>
        /// Only read in the editor, where RunningThroughValdeTro returns it instead of probing the
        /// native library.
        /// </summary>
        public bool RunningThroughValdeTroInEditor = true;

        public bool Initialize()
        {
            // Repeat calls on an initialized instance return early, so Init and the session start
            // run once.
            if (_instance != null && _instance.IsInitialized)
            {
                return true;
            }
            // Claimed before Init so that Instance below resolves to this component instead of
            // creating a new one.
            _instance = this;

            try
            {
                // The editor runs the library in development mode, builds in release mode.
                Init(Application.isEditor);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }

            if (Instance.IsInitialized)
            {
                try
                {
                    // Each call below throws on a negative native result, so a missing license or
                    // offline launcher surfaces here, not at first use.
                    var sessionKey = Instance.BeginGameSession();
                    // Trigger api methods to display errors
                    Instance.GetUserUuid64();
                    Instance.GetAppUuid64();
                    Instance.GetUserNickname();
                    SessionKey = sessionKey;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    // Outside the editor a failed session start quits the game; in the editor the
                    // error is only logged.
                    if (!Application.isEditor)
                    {
                        Application.Quit();
                    }
                    return false;
                }
            }
            else
            {
                Debug.LogError("Connection failed...");
                return false;
            }
            return true;
        }

        /// <summary>
        ///     ValdeTro sdk instance
        /// </summary>
        public static ValdeTroApi Instance
        {
            get
            {
                // Lazily creates a persistent host object, so touching Instance before Initialize
                // still yields a component that survives scene loads.
                if (_instance == null)
                {
                    var newObject = new GameObject("[ ValdeTro ]");
                    _instance = newObject.AddComponent<ValdeTroApi>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        /// <summary>
        ///     Running through ValdeTro, application was launched through SDK
        ///     In editor returns the value of RunningThroughValdeTroInEditor
        /// </summary>
        public static bool RunningThroughValdeTro()
        {
            if (Application.isEditor)
            {
                return Instance.RunningThroughValdeTroInEditor;
            }
            try
            {
                // Any successful call into the library proves it loaded; a missing library throws
                // DllNotFoundException, while other native failures still propagate.
                GetLibraryVersion();
                return true;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }

        private void OnDestroy()
        {
            // A duplicate component must not tear down the shared native state.
            if (_instance != this)
            {
                return;
            }
            _instance = null;

            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Session end comes first, while listeners and the library are still live; its
                // failure must not block Shutdown.
                ValdeTroNative.EndGameSession();
            }
            catch (Exception)
            {
                // Ignoring, application is exiting
            }

            Debug.Log("Removing listeners");
            UnregisterListeners();

            Debug.Log("Shutting down API");
            // After Shutdown no other native function may be called, so this stays last.
            ValdeTroNative.Shutdown();
            Debug.Log("Shutdown finished");
        }

        /// <param name="IsDevelopmentVersion">
        ///     Start development version
        /// </param>
        public void Init(bool IsDevelopmentVersion)
        {
            // Listeners are registered and IsInitialized set only if native init returns a
            // non-negative code.
            CheckResult(ValdeTroNative.Init(IsDevelopmentVersion));
            RegisterListeners();
            IsInitialized = true;
        }

        /// <returns>native library version</returns>
        public static string GetLibraryVersion()
        {
            const int bufferSize = 64;
            var buffer = new byte[bufferSize];
            // The native call returns the count of filled chars; only that prefix is kept, e.g. a
            // 5 char result from the 64 byte buffer gives a 5 char string.
            var charCount = (int)CheckResult(ValdeTroNative.GetLibraryVersion(buffer, bufferSize));
            return Encoding.ASCII.GetString(buffer).Substring(0, charCount);
        }


        /// <summary>
        ///     Start game session
        /// </summary>
        /// <returns>session key</returns>
        public string BeginGameSession()
        {
            const int bufferSize = 64;
            var buffer = new byte[bufferSize];
            var charCount = (int)CheckResult(ValdeTroNative.BeginGameSession(buffer, bufferSize));
            return Encoding.ASCII.GetString(buffer).Substring(0, charCount);
        }

        /// <summary>
        ///     End active game session
        /// </summary>
        public void EndGameSession()
        {
            CheckResult(ValdeTroNative.EndGameSession());
        }

        /// <summary>
        ///     Get id of current user
        /// </summary>
        /// <returns>user id</returns>
        public ulong GetUserId()
        {
            ulong id = 0;
            CheckResult(ValdeTroNative.GetUserId(out id));
            return id;
        }

        /// <summary>
        ///     Get id of current user
        /// </summary>
        /// <returns><see cref="Uuid64" />uuid of the user</returns>
        public Uuid64 GetUserUuid64()
        {
            return new Uuid64(GetUserId());
        }

        /// <summary>
        ///     Get application id
        /// </summary>
        /// <returns>application id</returns>
        public ulong GetAppId()
        {
            ulong id = 0;
            CheckResult(ValdeTroNative.GetAppId(out id));
            return id;
        }

        /// <summary>
        ///     Get application id
        /// </summary>
        /// <returns><see cref="Uuid64" />uuid of the application</returns>
        public Uuid64 GetAppUuid64()
        {
            return new Uuid64(GetAppId());
        }

        /// <summary>
        ///     Open ValdeTro webview overlay
        /// </summary>
        /// <param name="url">url to open in overlay</param>
        public void OpenOverlay(String url)
        {
            // The URL is passed as UTF-8 bytes with no terminating zero added here.
            CheckResult(ValdeTroNative.OpenOverlay(Encoding.UTF8.GetBytes(url)));

        }

        /// <returns>user interface locale ISO 639-1, default "en"</returns>
        public string GetUiLocale()
        {
            // Always "en"; the native library is not queried.
            return "en";
        }

        /// <returns>current user nickname</returns>
        public string GetUserNickname()
        {
            const int bufferSize = 512;
            var buffer = new byte[bufferSize];
            // Read as UTF-8, so non-ASCII nicknames decode intact.
            var charCount = (int)CheckResult(ValdeTroNative.GetUserNickname(buffer, bufferSize));
            return Encoding.UTF8.GetString(buffer, 0, charCount);
        }

        #region events

        /// <summary>
        ///     Invoice status has been changed
        /// </summary>
        public event InvoiceStatusEventHandler InvoiceStatusChanged;

        /// <summary>
        ///     Overlay status has been changed
        /// </summary>
        public event OverlayStatusEventHandler OverlayStatusChanged;

        /// <summary>
        ///     Register listeners on native side for event handling
        /// </summary>
        public void RegisterListeners()
        {
            // Stored in fields before taking pointers so the delegates stay reachable while
            // registered.
            _invoiceStatusChangedTunneling = invoiceStatusChanged;
            _overlayStatusChangedTunneling = overlayStatusChanged;

            ValdeTroNative.AddListener(EventType.InvoiceStatusEvent,
                Marshal.GetFunctionPointerForDelegate(_invoiceStatusChangedTunneling));
            ValdeTroNative.AddListener(EventType.OverlayStatusEvent,
                Marshal.GetFunctionPointerForDelegate(_overlayStatusChangedTunneling));
        }

        /// <summary>
        ///     Unregister listeners
        /// </summary>
        public void UnregisterListeners()
        {
            // Uses the same stored delegates, yielding the pointers that were registered.
            ValdeTroNative.RemoveListener(Marshal.GetFunctionPointerForDelegate(_invoiceStatusChangedTunneling));
            ValdeTroNative.RemoveListener(Marshal.GetFunctionPointerForDelegate(_overlayStatusChangedTunneling));
            _invoiceStatusChangedTunneling = null;
            _overlayStatusChangedTunneling = null;
        }

        private void overlayStatusChanged(IntPtr dataStruct)
        {
            // The native data is released right after this callback returns, so it is copied into
            // a managed struct first.
            var overlayStatus = (NativeOverlayStatusEvent)Marshal.PtrToStructure(dataStruct, typeof(NativeOverlayStatusEvent));
            // May run on a non-main thread, so subscribers should only save data for later
            // processing.
            if (OverlayStatusChanged != null)
            {
                OverlayStatusChanged.Invoke(overlayStatus.isVisible);
            }
        }

        private void invoiceStatusChanged(IntPtr dataStruct)
        {
            var invoice = (NativeInvoiceStatusEvent)Marshal.PtrToStructure(dataStruct, typeof(NativeInvoiceStatusEvent));
            if (InvoiceStatusChanged != null)
            {
                InvoiceStatusChanged.Invoke(new Uuid64(invoice.orderId), invoice.isSuccessful);
            }
        }

        #endregion

        #region checks

        private static long CheckResult(long result)
        {
            // Non-negative results are data, such as a char count, and pass through unchanged.
            if (result >= 0)
            {
                return result;
            }
            switch (result)
            {
                case LicenseIssuesException.Code:
                    throw new LicenseIssuesException();

                case LauncherIsOfflineException.Code:
                    throw new LauncherIsOfflineException();

                case NotInitializedException.Code:
                    throw new NotInitializedException();

                case InternalErrorException.Code:
                    throw new InternalErrorException();

                case InvalidArgumentsException.Code:
                    throw new InvalidArgumentsException();

                case GameSessionAlreadyExistsException.Code:
                    throw new GameSessionAlreadyExistsException();

                // Any negative code not listed maps to the general ValdeTroException.
                default:
                    throw new ValdeTroException();
            }
        }

        #endregion

        private void Update()
        {
            // Native events are only dispatched from here, once per frame, and only after Init.
            if (IsInitialized)
            {
                ValdeTroNative.OnUpdate();
            }
        }
    }
}
