/*
 * Base for a per-player panel that reads one Rewired player's UI actions, moves a highlight across
 * registered UIPlayerNavigableElement rows and forwards their value steps. Callers register the
 * elements, then call SetPlayer, which picks MOUSE, JOYSTICK or REMOTE behaviour for every row
 * from the player's controllers. They then toggle Navigable to expand or collapse the rows.
 * RunUpdate polls the input, either every frame from an internal coroutine when auto-update is on,
 * or when the caller invokes it. Submit, back and value changes leave through OnSubmit, OnBack and
 * OnValueChange.
 */
using System.Collections;
using System.Collections.Generic;

using Rewired;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using TalviNix.UI;

namespace TalviNix.Utils
{
    public abstract class UIPlayerNavigablePanel : MonoBehaviour, IColorable
    {
        [SerializeField] private CanvasGroup _cvsGroup;

        [Header("Text References")]
        [SerializeField] private Text _playerTitle;
        [SerializeField] private TextMeshProUGUI _playerTitleTPro;
        [SerializeField] private Text _avatarName;
        [SerializeField] private TextMeshProUGUI _avatarNameTPro;

        [SerializeField] private GlyphInputModeOverride _inputModeOverride;

        [Header("Icon References")]
        [SerializeField] private Image _separatorImageSmall;
        [SerializeField] private Image _readyIcon;

        [SerializeField] private GameObject _readyObject;
        [SerializeField] private TweenAnimator _readyTween;

        [Header("Navigation")]
        [SerializeField] private bool _boolAutoUpdate;

        [SerializeField] public Button _backButton;
        [SerializeField] public Button _submitButtons;
        [SerializeField] private string _selectNextAction = "UIPlayerRight";
        [SerializeField] private string _selectPrevAction = "UIPlayerLeft";
        [SerializeField] private string _selectUpAction = "UIPlayerUp";
        [SerializeField] private string _selectDownAction = "UIPlayerDown";
        [SerializeField] private string _submitAction = "UIPlayerSubmit";
        [SerializeField] private string _backAction = "UIPlayerBack";

        private LocalizedText _playerTitle_loc, _avatarName_loc;

        private Color _color;
        private Player _player;
        private List<UIPlayerNavigableElement> _navigableElements;
        /// <summary>
        /// Index into _navigableElements, matched against element Ids, which equal list indices
        /// because RegisterNavigableElement assigns them in order.
        /// </summary>
        private int _selectedIdx;

        private bool _inputActive;
        

        private Coroutine _updateRoutine;

        public System.Action OnSubmit;
        public System.Action OnBack;
        public System.Action<int, int> OnValueChange;

        /// <summary>
        /// Set when keyboard navigation moves the selection, so mouse or keyboard players then see
        /// a highlight; cleared when navigation is turned off.
        /// </summary>
        private bool _mouseReqHlight;

        public bool Visible
        {
            // Visibility is only the canvas group alpha; SetPlayer handles raycasts and
            // interactivity.
            get { return _cvsGroup.alpha > 0.0f; }
            set { _cvsGroup.alpha = value ? 1 : 0; }
        }
        public bool Navigable
        {
            get { return _inputActive && _player != null; }
            set
            {
                // Setting this refreshes the rows even with no player, in which case they
                // collapse. The submit button shows only when the getter also passes, meaning a
                // player is set.
                _inputActive = value;
                RefreshHighlight(value);
                if (_submitButtons)
                {
                    _submitButtons.gameObject.SetActive(Navigable);
                }
            }
        }

        public Color ColorableColor
        {
            get => _color;
            set
            {
                _color = value;
                if (_separatorImageSmall != null)
                {
                    _separatorImageSmall.color = value;
                }
                if (_avatarNameTPro != null)
                {
                    _avatarNameTPro.color = value;
                }
            }
        }

        protected virtual void Awake()
        {
            // Starts hidden and non-interactive until Visible and SetPlayer change it.
            _cvsGroup.interactable = false;
            _cvsGroup.alpha = 0.0f;

        }
        private void OnEnable()
        {
            if (_boolAutoUpdate)
            {
                // Any previous routine is stopped, so only one polling loop runs.
                if (_updateRoutine != null)
                {
                    StopCoroutine(_updateRoutine);
                }

                _updateRoutine = StartCoroutine(UpdateRoutine());
            }
        }

        private IEnumerator UpdateRoutine()
        {
            // Waits one frame before polling, then polls once per frame until _boolAutoUpdate is
            // cleared. Turning the flag back on needs a re-enable.
            yield return null;

            while (_boolAutoUpdate)
            {
                yield return null;
                RunUpdate();
            }
        }
        public void RunUpdate()
        {
            if (_player == null)
            {
                return;
            }

            // Back wins over submit when both are pressed in the same frame.
            if (_player.GetButtonDown(_backAction))
            {
                Back();
            }
            else if (_player.GetButtonDown(_submitAction))
            {
                Submit();
            }

            // Checked again because OnBack or OnSubmit subscribers run before this point and can
            // call SetPlayer(null).
            if (_player == null)
            {
                return;
            }

            if (_inputActive)
            {
                // Left and right step the selected row's value and end this frame's handling.
                if (_player.GetButtonDown(_selectNextAction))
                {
                    _navigableElements[_selectedIdx].OnSubmit(1);
                    return;
                }
                else if (_player.GetButtonDown(_selectPrevAction))
                {
                    _navigableElements[_selectedIdx].OnSubmit(-1);
                    return;
                }
                else if (_navigableElements.Count > 1 && _player.GetButtonDown(_selectUpAction))
                {
                    SoundManager.Play(SoundManager.UIEvent.Navigation);
                    // Up moves to the next index and wraps, so with 3 rows index 2 becomes 0.
                    _selectedIdx = (_selectedIdx + 1) % _navigableElements.Count;
                    // Marks the highlight as requested, so RefreshHighlight shows it even for
                    // mouse or keyboard players.
                    _mouseReqHlight = true;
                    RefreshHighlight(true);
                }
                else if (_navigableElements.Count > 1 && _player.GetButtonDown(_selectDownAction))
                {
                    SoundManager.Play(SoundManager.UIEvent.Navigation);
                    // Down moves to the previous index, and adding Count keeps the operand
                    // non-negative. With 3 rows, index 0 becomes (3+0-1)%3 = 2.
                    _selectedIdx = (_navigableElements.Count + _selectedIdx - 1) % _navigableElements.Count;
                    _mouseReqHlight = true;
                    RefreshHighlight(true);
                }
            }
        }

        public void Submit()
        {
            SoundManager.Play(SoundManager.UIEvent.Submit);
            if (OnSubmit != null)
            {
                OnSubmit();
            }
        }
        public void Back()
        {
            SoundManager.Play(SoundManager.UIEvent.Back);
            if (OnBack != null)
            {
                OnBack();
            }
        }

        public virtual void RegisterNavigableElement(UIPlayerNavigableElement playerNavigableElement)
        {
            // The list is created on first registration. SetPlayer and RefreshHighlight iterate
            // it, so register at least one element before calling them.
            if (_navigableElements == null)
            {
                _navigableElements = new List<UIPlayerNavigableElement>();
            }
            // The Id is the list position, which GetElement and the selection index rely on.
            // Registering the same element twice adds it again with a new Id and a second
            // subscription.
            playerNavigableElement.Id = _navigableElements.Count;
            playerNavigableElement.OnValueChanged += _OnValueChange;
            _navigableElements.Add(playerNavigableElement);
        }

        public virtual void SetReadyState(bool ready)
        {
            if (ready)
            {
                _readyObject.SetActive(true);
                _readyTween.Play(false);
            }
            else
            {
                _readyObject.SetActive(false);
            }
        }

        public virtual void SetReadyIcon(Sprite icon, Color color)
        {
            _readyIcon.sprite = icon;
            _readyIcon.color = color;
        }

        /// <summary>
        /// Relays a row's (Id, direction) to the panel's OnValueChange listeners.
        /// </summary>
        private void _OnValueChange(int id, int val)
        {
            if (OnValueChange != null)
            {
                OnValueChange(id, val);
            }
        }

        /// <summary>
        /// Assigns the polling player and configures the canvas group and rows for it. The rows'
        /// navigation types are set here, but their highlight state is not refreshed; that waits
        /// for the next Navigable change or up/down input.
        /// </summary>
        public virtual void SetPlayer(Player player)
        {
            _player = player;
            _inputModeOverride.SetPlayer(player);

            if (_backButton)
            {
                // The back and submit buttons show only while a player is assigned.
                _backButton.gameObject.SetActive(player != null );
            }

            if (_submitButtons)
            {
                _submitButtons.gameObject.SetActive(player != null);
            }

            if (player == null)
            {
                // With no player the panel ignores pointer input, and rows switch to REMOTE, which
                // hides their navigation roots.
                _cvsGroup.interactable = false;
                _cvsGroup.blocksRaycasts = false;

                for (int i = 0; i < _navigableElements.Count; i++)
                {
                    _navigableElements[i].PlayerNavType = PlayerNavigationType.REMOTE;
                }
            }
            else if (player.controllers.hasMouse || player.controllers.hasKeyboard)
            {
                // A mouse or keyboard makes the canvas group clickable and switches rows to MOUSE
                // behaviour, even if the player also has joysticks.
                _cvsGroup.interactable = true;
                _cvsGroup.blocksRaycasts = true;

                for (int i = 0; i < _navigableElements.Count; i++)
                {
                    _navigableElements[i].PlayerNavType = PlayerNavigationType.MOUSE;
                }
            }
            else
            {
                // Controller-only players navigate through RunUpdate alone, so pointer input on
                // the panel is blocked.
                _cvsGroup.interactable = false;
                _cvsGroup.blocksRaycasts = false;

                for (int i = 0; i < _navigableElements.Count; i++)
                {
                    _navigableElements[i].PlayerNavType = PlayerNavigationType.JOYSTICK;
                }
            }
        }

        /// <summary>
        /// Sets every row's NavigationState. When active with a player, mouse or keyboard players
        /// see all rows IDLE until a keyboard move sets _mouseReqHlight. After that, as for
        /// controllers, the selected row is HIGHLIGHT and the others IDLE. When inactive or without
        /// a player, the request flag resets and all rows collapse.
        /// </summary>
        private void RefreshHighlight(bool active)
        {
            if (active && _player != null)
            {
                if (_player.controllers.hasMouse || _player.controllers.hasKeyboard)
                {
                    if (!_mouseReqHlight)
                    {
                        foreach (UIPlayerNavigableElement element in _navigableElements)
                        {
                            element.NavigationState = NavigationState.IDLE;
                        }
                        return;
                    }
                }

                foreach (UIPlayerNavigableElement element in _navigableElements)
                {
                    if (element.Id == _selectedIdx)
                    {
                        element.NavigationState = NavigationState.HIGHLIGHT;
                    }
                    else
                    {
                        element.NavigationState = NavigationState.IDLE;
                    }
                }
            }
            else
            {
                _mouseReqHlight = false;
                foreach (UIPlayerNavigableElement element in _navigableElements)
                {
                    element.NavigationState = NavigationState.COLLAPSED;
                }
            }
        }

        public UIPlayerNavigableElement GetElement(int id)
        {
            // Ids are list indices, so an Id from OnValueChange finds its row; an index outside
            // the list throws.
            return _navigableElements[id];
        }

        public void SetPlayerTitle(string text, bool localised = false)
        {
            SetText(text, _playerTitleTPro, _playerTitle_loc, localised);
        }
        public void SetAvatarName(string text, bool localised = false)
        {
            SetText(text, _avatarNameTPro, _avatarName_loc, localised);
        }

        /// <summary>
        /// Same text routine as the row class: a null label does nothing, and localising uses the
        /// string as the LocalizedText ID. A missing LocalizedText falls back to showing the raw
        /// string.
        /// </summary>
        private void SetText(string textString, TextMeshProUGUI text, LocalizedText localizedText, bool tryToLocalise)
        {
            if (text == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(textString))
            {
                text.text = string.Empty;
            }

            if (tryToLocalise)
            {
                if ((localizedText == null))
                {
                    localizedText = text.GetComponent<LocalizedText>();
                }

                if ((localizedText == null))
                {
                    text.text = textString;
                    return;
                }

                localizedText.localizedStringID = textString;
                localizedText.Localize();
            }
            else
            {
                text.text = textString;
            }
        }
    }
}
