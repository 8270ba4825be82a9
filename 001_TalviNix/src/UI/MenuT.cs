using UnityEngine;

namespace TalviNix.UI
{
    /// <summary>
    /// Menu with one static Instance per concrete type T. The instance is the menu placed in the
    /// scene, or the one the menu manager makes from its prefab when Open finds none; a made one is
    /// destroyed again when it closes.
    /// </summary>
    public abstract class Menu<T> : Menu where T : Menu<T>
    {
        public static T Instance { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Instance = (T)this;
        }

        protected override void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
            base.OnDestroy();
        }

        public static void Open()
        {
            Open(null);
        }

        /// <summary>
        /// Puts the menu on top of the stack: OnSetup(menuParameters), then OnActivate. Instance
        /// stays null when there is neither a menu in the scene nor a prefab to make one from.
        /// </summary>
        public static void Open(MenuParameters menuParameters)
        {
            if (!_FindOrCreate())
            {
                return;
            }

            MenuManager.OpenMenu(Instance, menuParameters);
        }

        public static void Close()
        {
            if (Instance != null)
            {
                MenuManager.CloseMenu(Instance);
            }
        }

        public static bool IsOpen()
        {
            return Instance != null && MenuManager.IsInStack(Instance);
        }

        /// <summary>
        /// Shows the menu under the current top menu without activating it; another preview, or
        /// closing the menu that previewed it, hides it again.
        /// </summary>
        public static void Preview()
        {
            if (!_FindOrCreate())
            {
                return;
            }

            MenuManager.PreviewMenu(Instance);
        }

        private static bool _FindOrCreate()
        {
            if (Instance == null)
            {
                MenuManager.CreateMenu<T>();
            }

            if (Instance == null)
            {
                Debug.LogWarning("[MENU] No " + typeof(T).Name + " in the scene nor among the menu manager's prefabs.");
                return false;
            }
            return true;
        }
    }
}
