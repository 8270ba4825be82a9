/*
 * Turns the sibling Selectable's UI events and its interactable flag into one OnStateChanged
 * stream. Select and deselect come from the EventSystem handler interfaces. Pointer presses are
 * reported only while interactable. Interactable changes are polled in Update, since nothing calls
 * back for them. _selected remembers the last select state, so a pointer release can restore it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix.UI
{
    /// <summary>
    /// Reports the state changes of the sibling Selectable: selected, deselected, pressed, and
    /// enabled or disabled as its interactable flag changes.
    /// </summary>
    [RequireComponent(typeof(Selectable))]
    public class SelectableEvents : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerDownHandler, IPointerUpHandler
    {
        public event Action<SelectableState> OnStateChanged;

        private Selectable _selectable;
        private bool _interactable;
        private bool _selected;

        private void Awake()
        {
            _selectable = GetComponent<Selectable>();
            // Seeded from the current flag so the first Update does not report a change that never
            // happened.
            _interactable = _selectable.interactable;
        }

        private void Update()
        {
            if (_selectable.interactable != _interactable)
            {
                _interactable = _selectable.interactable;
                _Raise(_interactable ? SelectableState.Enabled : SelectableState.Disabled);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            _selected = true;
            _Raise(SelectableState.Selected);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            _selected = false;
            _Raise(SelectableState.Deselected);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Uses the cached flag, which can lag the Selectable by up to one frame until Update
            // catches up.
            if (_interactable)
            {
                _Raise(SelectableState.Pressed);
            }
        }

        /// <summary>
        /// Letting go goes back to selected or deselected.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (_interactable)
            {
                _Raise(_selected ? SelectableState.Selected : SelectableState.Deselected);
            }
        }

        private void _Raise(SelectableState state)
        {
            // The event is null when nobody is subscribed, hence the conditional invoke.
            OnStateChanged?.Invoke(state);
        }
    }
}
