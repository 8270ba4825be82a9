/*
 * Drives one row of a player panel: a title, content text, a three-layer icon, and left and right
 * arrow lights that show value stepping. The owning panel sets PlayerNavType and NavigationState
 * to choose which parts are visible, and it calls OnSubmit with a direction to step the value. It
 * also listens to OnValueChanged, which reports the element Id with that direction. Animator
 * events from an AnimatorEventReceiver hide and show the content text while the row animates.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace TalviNix.Utils
{
    public class UIPlayerNavigableElement : MonoBehaviour, IColorable
    {
        private NavigationState _navState;
        private PlayerNavigationType _playerNavType;

        [Header("Text References")]
        [SerializeField] private Text _titleText;
        [SerializeField] private TextMeshProUGUI _titleTextTPro;
        [SerializeField] private Text _contentText;
        [SerializeField] private TextMeshProUGUI _contentTextTPro;

        [Header("Icon References")]
        [SerializeField] private Image _icon;
        [SerializeField] private Image _iconFill;
        [SerializeField] private Image _iconBorder;
        [SerializeField] private Image _highlight;
        [SerializeField] private Image _leftArrowLight;
        [SerializeField] private Image _rightArrowLight;

        [Header("Animations and others")]
        [SerializeField] private Animator _anim;

        [SerializeField] private GameObject _navigationRoot;

        private LocalizedText _playerTitle_loc, _avatarName_loc;
        private Coroutine _btnPressRoutine;

        [Header("Parameters")]
        [SerializeField] public float _btnPressedTime = 0.1f;

        public string animExpandedParam = "Expanded";
        public string animResetParam = "Reset";

        private Color _color;
        /// <summary>
        /// Set by the panel to the element's index in its list, and passed back in OnValueChanged.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Receives (Id, direction), where the panel sends -1 for previous and 1 for next.
        /// </summary>
        public System.Action<int, int> OnValueChanged;

        public NavigationState NavigationState
        {
            get { return _navState; }
            set
            {
                switch (value)
                {
                    case NavigationState.IDLE:
                        _leftArrowLight.gameObject.SetActive(false);
                        _rightArrowLight.gameObject.SetActive(false);
                        _highlight.gameObject.SetActive(false);
                        _anim.SetBool(animExpandedParam, true);
                        // In IDLE the navigation root shows only for mouse navigation, so
                        // PlayerNavType must be set before the state for this to match.
                        _navigationRoot.SetActive(_playerNavType == PlayerNavigationType.MOUSE);
                        break;
                    case NavigationState.HIGHLIGHT:
                        _leftArrowLight.gameObject.SetActive(false);
                        _rightArrowLight.gameObject.SetActive(false);
                        _highlight.gameObject.SetActive(true);
                        _anim.SetBool(animExpandedParam, true);
                        _navigationRoot.SetActive(true);
                        break;
                    case NavigationState.COLLAPSED:
                        _leftArrowLight.gameObject.SetActive(false);
                        _rightArrowLight.gameObject.SetActive(false);
                        _highlight.gameObject.SetActive(false);
                        _anim.SetBool(animExpandedParam, false);
                        // Collapsing hides the content text at once; only a later PanelDown
                        // animator event turns it back on.
                        _contentTextTPro.enabled = false;
                        _navigationRoot.SetActive(false);
                        break;
                }

                _navState = value;
            }
        }

        public PlayerNavigationType PlayerNavType
        {
            get { return _playerNavType; }
            set
            {
                // Every change of navigation type first clears both arrow lights and fires the
                // reset trigger on the animator.
                _leftArrowLight.gameObject.SetActive(false);
                _rightArrowLight.gameObject.SetActive(false);
                _anim.SetTrigger(animResetParam);

                // JOYSTICK leaves the navigation root as it was.
                switch (value)
                {
                    case PlayerNavigationType.MOUSE:
                        _navigationRoot.SetActive(true);
                        break;
                    case PlayerNavigationType.REMOTE:
                        _navigationRoot.SetActive(false);
                        break;
                }

                _playerNavType = value;
            }
        }

        public Color ColorableColor
        {
            get => _color;
            set
            {
                _color = value;

                if (_titleTextTPro != null)
                {
                    // Only the TextMeshPro title is tinted here. SetTricon also uses the stored
                    // color later for the fill layer.
                    _titleTextTPro.color = value;
                }
            }
        }

        private void Awake()
        {
            // The listener is attached only if the animator object carries an
            // AnimatorEventReceiver; otherwise animation never toggles the content text.
            AnimatorEventReceiver anim = _anim.GetComponent<AnimatorEventReceiver>();
            if (anim != null)
            {
                anim.OnAnimatorEvent += OnAnimEvent;
            }
        }

        public void OnSubmit(int direction)
        {
            // Any running flash is stopped first, so its delayed switch-off cannot cut the new
            // flash short.
            if (_btnPressRoutine != null)
            {
                StopCoroutine(_btnPressRoutine);
            }
            _btnPressRoutine = StartCoroutine(BtnPressRoutine(direction));

            // A negative direction plays the previous sound, and zero or positive plays the next
            // sound.
            if (direction < 0)
            {
                SoundManager.Play(SoundManager.UIEvent.SelectPrevious);
            }
            else
            {
                SoundManager.Play(SoundManager.UIEvent.SelectNext);
            }

            // The change is reported on every call; the element keeps no value of its own.
            if (OnValueChanged != null)
            {
                OnValueChanged(Id, direction);
            }
        }
        public void OnPointerEnter(int direction)
        {
            SoundManager.Play(SoundManager.UIEvent.Navigation);

            // A direction of 0 lights neither arrow.
            _leftArrowLight.gameObject.SetActive(direction < 0);
            _rightArrowLight.gameObject.SetActive(direction > 0);
        }
        public void OnPointerExit(int direction)
        {
            // Only the arrow for the given side is turned off, and zero changes nothing.
            if (direction > 0)
            {
                _rightArrowLight.gameObject.SetActive(false);
                return;
            }
            else if (direction < 0)
            {
                _leftArrowLight.gameObject.SetActive(false);
            }
        }

        private void OnAnimEvent(string evName)
        {
            // Event names are compared exactly and case-sensitively, and any other event is
            // ignored.
            if (evName.Equals("PanelUp"))
            {
                _contentTextTPro.enabled = false;
                return;
            }

            if (evName.Equals("PanelDown"))
            {
                _contentTextTPro.enabled = true;
            }
        }

        private IEnumerator BtnPressRoutine(int direction)
        {
            // REMOTE navigation gets no arrow flash. MOUSE and JOYSTICK light the arrow that
            // matches the sign of direction.
            switch (PlayerNavType)
            {
                case PlayerNavigationType.MOUSE:

                    _rightArrowLight.gameObject.SetActive(direction > 0);
                    _leftArrowLight.gameObject.SetActive(direction < 0);

                    break;
                case PlayerNavigationType.JOYSTICK:
                    
                    _rightArrowLight.gameObject.SetActive(direction > 0);
                    _leftArrowLight.gameObject.SetActive(direction < 0);

                    break;
            }

            // Uses real time, so the flash ends even while the time scale is zero.
            yield return new WaitForSecondsRealtime(_btnPressedTime);

            // The type is read again after the wait, so the lights are cleared according to the
            // type at that moment.
            switch (PlayerNavType)
            {
                case PlayerNavigationType.MOUSE:

                    _leftArrowLight.gameObject.SetActive(false);
                    _rightArrowLight.gameObject.SetActive(false);
                    break;

                case PlayerNavigationType.JOYSTICK:

                    _leftArrowLight.gameObject.SetActive(false);
                    _rightArrowLight.gameObject.SetActive(false);
                    break;
            }
        }

        public void SetTricon(Sprite icon, Color color, Sprite border = null, Sprite colorFill = null)
        {
            // Without the base icon image the whole call does nothing, including the border and
            // fill.
            if (_icon == null)
            {
                return;
            }

            if (icon != null)
            {
                _icon.enabled = true;
                _icon.sprite = icon;
                _icon.color = color;
            }
            else
            {
                // A missing sprite hides the layer and resets its tint to white.
                _icon.enabled = false;
                _icon.color = Color.white;
            }

            if (border != null)
            {
                _iconBorder.enabled = true;
                _iconBorder.sprite = border;
                // The border is always white, whatever color is passed.
                _iconBorder.color = Color.white;
            }
            else
            {
                _iconBorder.enabled = false;
                _iconBorder.color = Color.white;
            }

            if (colorFill != null)
            {
                _iconFill.enabled = true;
                _iconFill.sprite = colorFill;
                // The fill takes ColorableColor as it stands at this call, not the color argument,
                // so set the element's color first.
                _iconFill.color = _color;
            }
            else
            {
                _iconFill.enabled = false;
                _iconFill.color = Color.white;
            }
        }
        public void SetTitle(string text, bool localised = false)
        {
            SetText(text, _titleTextTPro, _playerTitle_loc, localised);
        }
        /// <summary>
        /// The explicit color overrides the ColorableColor tint on the title until ColorableColor
        /// is set again.
        /// </summary>
        public void SetTitle(string text, Color color, bool localised = false)
        {
            SetText(text, _titleTextTPro, _playerTitle_loc, localised);
            _titleTextTPro.color = color;
        }
        public void SetContent(string text, bool localised = false)
        {
            SetText(text, _contentTextTPro, _avatarName_loc, localised);
        }
        /// <summary>
        /// Writes textString into a TextMeshPro label, and a null label makes the call do nothing.
        /// When tryToLocalise is true and a LocalizedText is given or found on the label, the
        /// string becomes that component's string ID and the component localises it. Without such a
        /// component the raw string is shown. The component found here is held only in the
        /// parameter, so the lookup repeats on each call.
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
