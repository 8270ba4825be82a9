/*
 * Base for menus whose buttons open submenus. Selecting a button calls OnPreviewSubmenu and
 * clicking it calls OnEnterSubmenu, each with the button's index; both do nothing unless a
 * subclass overrides them. The optional return button is shown while the menu is active and hidden
 * on deactivation.
 */
using TalviNix.UI;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix
{
    public abstract class PreviewMenu<T> : SimpleMenu<T> where T : PreviewMenu<T>
    {
        //========================================
        //references
        public Button[] submenuButtons;
        public Button returnButton;

        //========================================
        //overrides
        protected override void Awake()
        {
            base.Awake();

            for (int i = 0; i < submenuButtons.Length; i++)
            {
                Button button = submenuButtons[i];
                // A per-iteration copy, so each listener captures its own index instead of the
                // shared loop variable.
                int idx = i;

                //click response
                button.onClick.AddListener(() => 
                {
                    OnEnterSubmenu(idx);
                });

                //select response
                EventTrigger trigger = button.gameObject.GetComponent<EventTrigger>();
                // Reuses an existing EventTrigger so triggers already on the button are kept.
                if (trigger == null)
                {
                    trigger = button.gameObject.AddComponent<EventTrigger>();
                }
                
                EventTrigger.Entry pointerEnter = new EventTrigger.Entry();
                // Select fires whenever the EventSystem selects the button, which drives the
                // preview.
                pointerEnter.eventID = EventTriggerType.Select;
                pointerEnter.callback.AddListener(data => { OnPreviewSubmenu(idx); });

                trigger.triggers.Add(pointerEnter);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            if (returnButton)
            {
                returnButton.gameObject.SetActive(true);
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            if (returnButton)
            {
                returnButton.gameObject.SetActive(false);
            }
        }

        //========================================
        //interface
        public virtual void OnPreviewSubmenu(int idx) { }
        public virtual void OnEnterSubmenu(int idx) { }
    }
}
