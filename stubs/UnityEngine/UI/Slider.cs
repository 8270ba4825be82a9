// Stand-in for Unity's UnityEngine.UI.Slider: a value kept within min..max (whole if asked) that fires onValueChanged when it changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        protected Slider() { }

        public SliderEvent onValueChanged { get => _onValueChanged; }

        /// <summary>Changing a bound brings the value back within the bounds (firing onValueChanged if it moves).</summary>
        public float minValue
        {
            get => _minValue;
            set
            {
                if (_minValue == value) return;
                _minValue = value;
                Set(_value, true);
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                if (_maxValue == value) return;
                _maxValue = value;
                Set(_value, true);
            }
        }

        public bool wholeNumbers
        {
            get => _wholeNumbers;
            set
            {
                if (_wholeNumbers == value) return;
                _wholeNumbers = value;
                Set(_value, true);
            }
        }

        public virtual float value
        {
            get => _wholeNumbers ? Mathf.Round(_value) : _value;
            set => Set(value, true);
        }

        private float Clamp(float v)
        {
            v = Mathf.Clamp(v, _minValue, _maxValue);
            return _wholeNumbers ? Mathf.Round(v) : v;
        }

        private void Set(float input, bool sendCallback)
        {
            float v = Clamp(input);
            if (_value == v) return;
            _value = v;
            if (sendCallback) _onValueChanged.Invoke(v);
        }

        private float StepSize => _wholeNumbers ? 1f : (_maxValue - _minValue) * 0.1f;

        /// <summary>Left and right step the value; up and down move the selection.</summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            // Left and right always step and up and down always navigate; Unity follows the
            // slider's direction, reverses for reversed sliders, and steps only when no selectable
            // lies that way.
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: Set(value - StepSize, true); break;
                case MoveDirection.Right: Set(value + StepSize, true); break;
                default: base.OnMove(eventData); break;
            }
        }
    }
}
