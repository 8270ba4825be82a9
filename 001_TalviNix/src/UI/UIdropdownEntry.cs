/*
 * One option in a UIDropdown: it shows a localized label and, when OnButtonClick runs, invokes the
 * UnityEvent handed over by RegisterEvents, doing nothing if none was registered.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TalviNix.UI
{
    public class UIDropdownEntry : MonoBehaviour
    {
        [Header("References")] 
        public LocalizedText localizedText;
        public Button button;

        UnityEvent _event;
        
        
        public void SetName(string locTagId)
        {
            localizedText.SetLocalizedId(locTagId);
        }

        public void RegisterEvents(UnityEvent unityEvent)
        {
            _event = unityEvent;
        }

        public void OnButtonClick()
        {
            if (_event != null)
            {
                _event.Invoke();
            }
        }
    }
}
