// Stand-in for Unity's UnityEngine.UI.InputField: text and focus; activating (in the frame's LateUpdate, as Unity does) selects
// the text, which the first typed character replaces; ending an edit fires onEndEdit (typing comes from Hosting.UIInput).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType
        {
            Standard = 0,
            Password = 7
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private ContentType _contentType;
        [SerializeField] private string _text = "";
        [SerializeField] private int _characterLimit;
        [SerializeField] private char _asteriskChar = '*';
        [SerializeField] private SubmitEvent _onEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent _onValueChanged = new OnChangeEvent();
        private bool _focused;
        private bool _allSelected;
        private bool _activateNext;

        protected InputField() { }

        public ContentType contentType { get => _contentType; set => _contentType = value; }
        public SubmitEvent onEndEdit { get => _onEndEdit; }
        public OnChangeEvent onValueChanged { get => _onValueChanged; }
        public OnValidateInput onValidateInput { get; set; }
        public char asteriskChar { get => _asteriskChar; }

        /// <summary>At most this many characters (0: no limit); the text is cut to it.</summary>
        public int characterLimit
        {
            get => _characterLimit;
            set
            {
                _characterLimit = Math.Max(0, value);
                text = _text;
            }
        }

        /// <summary>Never null, cut to the character limit; a change fires onValueChanged.</summary>
        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (_characterLimit > 0 && value.Length > _characterLimit) value = value.Substring(0, _characterLimit);
                if (_text == value) return;
                _text = value;
                _onValueChanged.Invoke(_text);
            }
        }

        /// <summary>Characters typed while the field is being edited: each goes through onValidateInput ('\0' drops it),
        /// replaces the selected text (the first after activation) and goes through the character limit, then onValueChanged
        /// fires.</summary>
        internal void Type(string chars)
        {
            foreach (char typed in chars)
            {
                if (!_focused) return;
                char c = typed;
                if (onValidateInput != null) c = onValidateInput(_text, _text.Length, c);
                if (c == '\0' || !_focused) continue;
                string kept = _allSelected ? "" : _text;
                _allSelected = false;
                if (_characterLimit > 0 && kept.Length >= _characterLimit) continue;
                text = kept + c;
            }
        }

        /// <summary>Enter while the field is being edited ends the edit (one line fields).</summary>
        internal void Enter()
        {
            if (_focused) DeactivateInputField();
        }

        /// <summary>Starts editing (if active and interactable) in this frame's LateUpdate, as Unity does: a selection made
        /// meanwhile (e.g. a menu opened in the same frame) does not end an edit not begun yet.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            _activateNext = true;
        }

        /// <summary>The field gains focus, selecting its text, and becomes EventSystem.current's selection.</summary>
        protected virtual void LateUpdate()
        {
            if (!_activateNext) return;
            if (!_focused)
            {
                EventSystem es = EventSystem.current;
                if (es != null && !es.alreadySelecting && es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
                _allSelected = true;
                _focused = true;
            }
            _activateNext = false;
        }

        /// <summary>Ends editing: onEndEdit gets the text. Nothing happens if the field was not being edited.</summary>
        public void DeactivateInputField()
        {
            if (!_focused) return;
            _focused = false;
            _onEndEdit.Invoke(_text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!_focused) ActivateInputField();
        }

        /// <summary>A disabled field stops editing without ending the edit.</summary>
        protected override void OnDisable()
        {
            _focused = false;
            base.OnDisable();
        }
    }
}
