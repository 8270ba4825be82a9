using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace TalviNix.UI
{
    /// <summary>
    /// One per scene: keeps the stack of open menus (shared by all managers) and makes the menus of
    /// its prefab list on demand. The last manager to wake is the Instance; a persistent one
    /// outlives scene loads.
    /// </summary>
    public class MenuManager : MonoBehaviour
    {
        public enum InputMode
        {
            Mouse,
            Keyboard,
            Controller
        }

        /// <summary>
        /// The back action of the global UI map, read from the system player and from the player
        /// given UI control.
        /// </summary>
        public const string c_backAction = "UIGlobalBack";

        /// <summary>
        /// A seated player's own back in a lobby slot (the same button as the global back on a pad).
        /// </summary>
        private const string c_playerBackAction = "UIPlayerBack";

        public static MenuManager Instance { get; set; }

        /// <summary>
        /// Set by the InputManager from the last device used; menus auto select unless it is the
        /// mouse.
        /// </summary>
        public static InputMode CurrentInputMode { get; set; }

        public bool persistent = false;

        /// <summary>
        /// Menu prefabs Open makes an instance of when the scene holds none.
        /// </summary>
        public List<Menu> menus = new List<Menu>();

        private static readonly List<Menu> _stack = new List<Menu>();
        private static Menu _preview;
        private static Menu _previewOwner;
        private static Menu _frozenMenu;

        protected virtual void Awake()
        {
            Instance = this;
            if (persistent)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        #region Stack
        /// <summary>
        /// The last opened menu that is not passive.
        /// </summary>
        internal static Menu Top
        {
            get
            {
                _Prune();
                return _stack.FindLast(m => !m.passive);
            }
        }

        internal static bool IsInStack(Menu menu)
        {
            return _stack.Contains(menu);
        }

        internal static bool IsTop(Menu menu)
        {
            return menu == _stack.FindLast(m => !m.passive);
        }

        /// <summary>
        /// Covers the current top menu (unless this one is an overlay or passive) and puts this one above it. The scene's
        /// base screen (the stack's first: the main menu, the lobby, the HUD, the halls) is left, deactivated: its
        /// OnActivate/OnDeactivate pair follows its being on view (the main menu's player check handler, the lobby's join
        /// buttons); another base screen (one back does not close) opened over it takes its place (the lobby after the
        /// awards). A screen opened over another is only made inactive (see Menu.Cover). A menu already open is taken out
        /// and put on top again, going through OnSetup and OnActivate once more (a passive one is not deactivated in
        /// between, so it keeps what it shows).
        /// </summary>
        internal static void OpenMenu(Menu menu, MenuParameters parameters)
        {
            _Prune();
            if (_preview == menu)
            {
                _preview = null;
                _previewOwner = null;
            }

            if (_stack.Remove(menu) && menu.IsActive && !menu.passive)
            {
                menu.OnDeactivate();
            }
            menu._covered = false;

            Menu top = Top;
            if (top != null && top.IsActive && !menu.overlay && !menu.passive)
            {
                bool topIsBase = top == _stack.Find(m => !m.passive);
                if (topIsBase && !menu.closeOnBack)
                {
                    _Remove(top, true);
                }
                else if (topIsBase)
                {
                    top.OnDeactivate();
                }
                else
                {
                    top.Cover();
                }
            }

            _stack.Add(menu);
            menu.gameObject.SetActive(true);
            menu._activatedFrame = Time.frameCount;
            menu.OnSetup(parameters);
            menu.OnActivate();
        }

        /// <summary>
        /// Takes the menu out of the stack and hides it; a menu the manager made (but the HUD) is destroyed. When
        /// it was on top, the menu under it is activated again.
        /// </summary>
        internal static void CloseMenu(Menu menu)
        {
            if (menu == _preview)
            {
                _HidePreview();
                return;
            }

            int idx = _stack.IndexOf(menu);
            if (idx < 0)
            {
                return;
            }

            bool wasTop = IsTop(menu);
            _Remove(menu, true);

            if (wasTop)
            {
                Menu top = Top;
                if (top != null && !top.IsActive)
                {
                    top._covered = false;
                    top._activatedFrame = Time.frameCount;
                    top.OnActivate();
                }
            }
        }

        internal static void PreviewMenu(Menu menu)
        {
            if (IsInStack(menu))
            {
                return;
            }

            if (_preview != null && _preview != menu)
            {
                _HidePreview();
            }

            _preview = menu;
            _previewOwner = Top;
            menu.gameObject.SetActive(true);
            menu.OnPreview();
        }

        /// <summary>
        /// Called by a menu being destroyed: it leaves the stack with no further calls.
        /// </summary>
        internal static void Forget(Menu menu)
        {
            _stack.Remove(menu);
            if (_preview == menu)
            {
                _preview = null;
            }
            if (_previewOwner == menu)
            {
                _HidePreview();
            }
        }

        /// <summary>
        /// Closes every open menu, top first. With hideMenus false they leave the stack but stay on
        /// screen, e.g. under a loading screen that is fading in before a scene change.
        /// </summary>
        public static void CloseAllMenus(bool hideMenus = true)
        {
            _Prune();
            _HidePreview();
            for (int i = _stack.Count - 1; i >= 0; i--)
            {
                if (i < _stack.Count)
                {
                    _Remove(_stack[i], hideMenus);
                }
            }
        }

        public void FreezeTopMenu()
        {
            UnfreezeTopMenu();
            _frozenMenu = Top;
            if (_frozenMenu != null)
            {
                _frozenMenu._frozen = true;
            }
        }

        public void UnfreezeTopMenu()
        {
            if (_frozenMenu != null)
            {
                _frozenMenu._frozen = false;
            }
            _frozenMenu = null;
        }

        private static void _Remove(Menu menu, bool hide)
        {
            _stack.Remove(menu);
            if (menu.IsActive || menu._covered)
            {
                menu._covered = false;
                menu.OnDeactivate();
            }

            if (_previewOwner == menu)
            {
                _HidePreview();
            }

            if (hide)
            {
                _Hide(menu);
            }
        }

        private static void _HidePreview()
        {
            Menu preview = _preview;
            _preview = null;
            _previewOwner = null;
            if (preview != null)
            {
                _Hide(preview);
            }
        }

        private static void _Hide(Menu menu)
        {
            menu.gameObject.SetActive(false);
            // The HUD stays for the match when hidden: the modes show it again and avatars register with it.
            if (menu._createdByManager && !(menu is GameHUD))
            {
                Destroy(menu.gameObject);
            }
        }

        /// <summary>
        /// Drops menus destroyed or hidden from outside (e.g. a manager deactivating every menu of
        /// its scene).
        /// </summary>
        private static void _Prune()
        {
            _stack.RemoveAll(m => m == null || !m.gameObject.activeSelf);
        }
        #endregion

        #region Creation
        /// <summary>
        /// Makes an instance of the first prefab of the current manager that is a T, under the
        /// manager.
        /// </summary>
        internal static void CreateMenu<T>() where T : Menu
        {
            if (Instance == null)
            {
                return;
            }

            Menu prefab = Instance.menus.Find(m => m is T);
            if (prefab == null)
            {
                return;
            }

            Menu menu = Instantiate(prefab, Instance.transform);
            menu._createdByManager = true;
        }
        #endregion

        #region Input
        internal static bool IsBackPressed()
        {
            if (!ReInput.isReady)
            {
                return false;
            }

            // A menu whose back button answers the system player's back itself (a UIButton, as the game's back
            // buttons are) is left to that button.
            Menu top = Top;
            if (top != null && System.Array.Exists(top.GetComponentsInChildren<UIButton>(), b => b.enabled && b.systemPlayer && b.submitAction == c_backAction))
            {
                return false;
            }

            foreach (Player player in ReInput.players.GetPlayers(true))
            {
                if (player.GetButtonDown(c_backAction))
                {
                    // Pressed as the own back of a player seated in one of the top menu's slots, it leaves that slot only.
                    return top == null || !System.Array.Exists(top.GetComponentsInChildren<LobbyPlayerSlot>(),
                        s => s.Player != null && s.InputPlayer != null && s.InputPlayer.GetButtonDown(c_playerBackAction));
                }
            }
            return false;
        }
        #endregion
    }
}
