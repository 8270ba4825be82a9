// Stand-in for Unity's UnityEngine.UI.Dropdown: options and chosen index (onValueChanged on a change) shown in the caption; no list is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string _text;
            [SerializeField] private Sprite _image;

            public OptionData() { }
            public OptionData(string text, Sprite image) { _text = text; _image = image; }

            public string text { get => _text; set => _text = value; }
            public Sprite image { get => _image; set => _image = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private Text _captionText;
        /// <summary>
        /// Only handed back through itemText; Unity uses it to fill the items of the option list it
        /// builds, which is never built here.
        /// </summary>
        [SerializeField] private Text _itemText;
        [SerializeField] private int _value;
        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private DropdownEvent _onValueChanged = new DropdownEvent();

        protected Dropdown() { }

        public Text captionText { get => _captionText; }
        public Text itemText { get => _itemText; }
        public List<OptionData> options { get => _options; }
        public DropdownEvent onValueChanged { get => _onValueChanged; }

        /// <summary>Kept within the options; a change refreshes the caption and fires onValueChanged.</summary>
        public int value
        {
            get => _value;
            set
            {
                int v = Mathf.Clamp(value, 0, Mathf.Max(0, _options.Count - 1));
                if (_value == v) return;
                _value = v;
                RefreshShownValue();
                _onValueChanged.Invoke(_value);
            }
        }

        /// <summary>Closes the option list (none is shown here).</summary>
        public void Hide() { }

        public void RefreshShownValue()
        {
            if (_captionText == null) return;
            _captionText.text = _options.Count > 0 && _value >= 0 && _value < _options.Count ? _options[_value].text ?? "" : "";
        }

        public void AddOptions(List<OptionData> options)
        {
            _options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
            RefreshShownValue();
        }
    }
}
