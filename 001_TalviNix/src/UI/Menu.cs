using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix.UI
{
    /// <summary>
    /// A screen of the menu stack kept by MenuManager. Opening calls OnSetup then OnActivate, closing
    /// OnDeactivate; a menu covered by another is inactive (the scene's base screen deactivated) and
    /// activated again when it is back on top. The top menu gets OnUpdate each frame and the back
    /// input.
    /// </summary>
    public abstract class Menu : MonoBehaviour
    {
        [Header("Menu")]
        public bool showMouseCursor = true;
        /// <summary>
        /// Selects a selectable on activation when the input is not the mouse.
        /// </summary>
        public bool autoSelect = true;
        /// <summary>
        /// Gives the selection back to the menu when it is lost while this menu is on top.
        /// </summary>
        public bool keepSelected = false;
        /// <summary>
        /// Whether the back input closes the menu when it has no back handler of its own (a scene's base screen, e.g.
        /// the halls' screen, stays).
        /// </summary>
        public bool closeOnBack = true;
        /// <summary>
        /// What the back input does instead when the menu does not close on back (e.g. the lobby's pause).
        /// </summary>
        public UnityEvent onBack = new UnityEvent();
        /// <summary>
        /// A popup opened over the top menu, which stays active under it (e.g. the remapping popup over the controls
        /// menu): closing it activates nothing again.
        /// </summary>
        public bool overlay = false;
        /// <summary>
        /// A panel shown over the screens that takes no input (e.g. the room's events): it is never the top menu, so the
        /// menu under it stays on top and active.
        /// </summary>
        public bool passive = false;

        /// <summary>
        /// Raised by OnActivate, each time the menu becomes the top menu.
        /// </summary>
        public Action OnActivated;

        protected bool _active;
        /// <summary>
        /// While set, the selection is left as it is, e.g. while a text field has it.
        /// </summary>
        protected bool _freezeSelection;
        protected GameObject _lastValidSelection;
        protected Selectable _currentAutoSelect;
        protected List<Selectable> _selectables = new List<Selectable>();

        private Canvas _canvas;

        // Kept by MenuManager.
        internal bool _createdByManager;
        internal bool _frozen;
        internal bool _covered;
        internal int _activatedFrame = -1;

        public bool IsActive { get { return _active; } }

        public bool CanClose { get; set; } = true;

        /// <summary>
        /// The scaler of the menu's canvas, set by menus that lay out slots against it.
        /// </summary>
        public CanvasScaler CanvasScaler { get; set; }

        public Canvas Canvas
        {
            get
            {
                if (_canvas == null)
                {
                    _canvas = GetComponentInChildren<Canvas>(true);
                }
                return _canvas;
            }
        }

        protected virtual void Awake()
        {
        }

        protected virtual void OnDestroy()
        {
            MenuManager.Forget(this);
        }

        private void Update()
        {
            if (!_active || _frozen || !MenuManager.IsTop(this))
            {
                return;
            }

            _KeepSelection();

            // The input that opened or uncovered this menu this frame is not read as a back press.
            if (_activatedFrame != Time.frameCount && MenuManager.IsBackPressed())
            {
                OnBackPressed();
                if (!MenuManager.IsTop(this))
                {
                    return;
                }
            }

            OnUpdate();
        }

        #region Hooks
        /// <summary>
        /// Receives the parameters the menu was opened with (null when none), before OnActivate.
        /// </summary>
        public virtual void OnSetup(MenuParameters parameters)
        {
        }

        public virtual void OnActivate()
        {
            _active = true;
            _RefreshSelectables();
            if (autoSelect)
            {
                AutoSelect(MenuManager.CurrentInputMode != MenuManager.InputMode.Mouse);
            }

            if (OnActivated != null)
            {
                OnActivated();
            }
        }

        public virtual void OnDeactivate()
        {
            _active = false;
        }

        /// <summary>
        /// Shown as a preview: visible under the menu that previews it, not active.
        /// </summary>
        public virtual void OnPreview()
        {
        }

        public virtual void OnBackPressed()
        {
            if (closeOnBack)
            {
                MenuManager.CloseMenu(this);
            }
            else
            {
                onBack.Invoke();
            }
        }

        protected virtual void OnUpdate()
        {
        }
        #endregion

        /// <summary>
        /// Made inactive by a screen opened over it, without OnDeactivate: to a screen opened over another, that is its
        /// close (it saves, unpauses, tells its owner, drops what it still waits for, as the welcome screen's loot).
        /// </summary>
        internal void Cover()
        {
            _active = false;
            _covered = true;
        }

        #region Selection
        public void RefreshSelectables()
        {
            _RefreshSelectables();
        }

        /// <summary>
        /// With state set, selects _currentAutoSelect, or else the first interactable selectable of
        /// the menu. Without it (mouse input) nothing is selected.
        /// </summary>
        /// <summary>
        /// Adds a selectable made after the menu was set up to those AutoSelect picks from.
        /// </summary>
        public void RegisterSelectable(Selectable selectable)
        {
            if (selectable != null && !_selectables.Contains(selectable))
            {
                _selectables.Add(selectable);
            }
        }

        public void UnregisterSelectable(Selectable selectable)
        {
            _selectables.Remove(selectable);
            if (_currentAutoSelect == selectable)
            {
                _currentAutoSelect = null;
            }
        }

        public virtual void AutoSelect(bool state)
        {
            if (!state)
            {
                return;
            }

            Selectable target = _IsValid(_currentAutoSelect) ? _currentAutoSelect : null;
            for (int i = 0; target == null && i < _selectables.Count; i++)
            {
                if (_IsValid(_selectables[i]))
                {
                    target = _selectables[i];
                }
            }

            if (target != null)
            {
                _currentAutoSelect = target;
                _Select(target.gameObject);
            }
        }

        public void EnableMouse(bool state)
        {
            showMouseCursor = state;
        }

        protected void _RefreshSelectables()
        {
            _selectables.Clear();
            GetComponentsInChildren(_selectables);
        }

        /// <summary>
        /// Keeps the current selection when it is a live part of this menu; otherwise selects the
        /// last valid selection, or auto selects.
        /// </summary>
        protected void _RefreshSelection()
        {
            GameObject current = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (_IsOwnSelection(current))
            {
                _lastValidSelection = current;
                return;
            }

            _RefreshLastSelection();
        }

        /// <summary>
        /// Selects the last valid selection again, e.g. after a list was rebuilt; auto selects when
        /// it is gone.
        /// </summary>
        protected void _RefreshLastSelection()
        {
            if (_IsOwnSelection(_lastValidSelection))
            {
                _Select(_lastValidSelection);
                return;
            }

            _RefreshSelectables();
            AutoSelect(MenuManager.CurrentInputMode != MenuManager.InputMode.Mouse);
        }

        private void _KeepSelection()
        {
            if (_freezeSelection || EventSystem.current == null)
            {
                return;
            }

            GameObject current = EventSystem.current.currentSelectedGameObject;
            if (_IsOwnSelection(current))
            {
                _lastValidSelection = current;
            }
            else if (current != null && !current.activeInHierarchy)
            {
                // The selected object was hidden (e.g. a closed text field).
                _RefreshLastSelection();
            }
            else if (keepSelected && MenuManager.CurrentInputMode != MenuManager.InputMode.Mouse)
            {
                _RefreshLastSelection();
            }
        }

        private bool _IsOwnSelection(GameObject go)
        {
            return go != null && go.activeInHierarchy && go.transform.IsChildOf(transform);
        }

        private bool _IsValid(Selectable selectable)
        {
            return selectable != null && selectable.gameObject.activeInHierarchy && selectable.IsInteractable();
        }

        private static void _Select(GameObject go)
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(go);
            }
        }
        #endregion
    }
}
