/*
 * One page of a UIMenuTab. Setup stores the index the tab bar gives it and localizes its title.
 * SetHighlight shows or hides the highlight and content together, and SetAccessState enables or
 * disables the whole page. OnMouseSelect reports the page's index through OnSelect so the tab bar
 * can switch to it. Subclasses can override the reset and close hooks.
 */
using TalviNix.UI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix
{
    public class UIMenuTabPage : MonoBehaviour, IMenuTab
    {
        [Header("Name and tab stuff")]
        public string tabNameTag;
        public GameObject highlightRoot;
        public Text tabNameText;
        public TextMeshProUGUI tabNameTextTPro;
        public GameObject displayPanel;

        /// <summary>
        /// UIMenuTab subscribes here during Show.
        /// </summary>
        public Action<int> OnSelect;

        protected int _tabIdx;

        protected LocalizedText _localizedName;

        public int TabIdx
        {
            get
            {
                return _tabIdx;
            }
        }
        public IMenuTabHandler ParentMenu
        {
            get; set;
        }

        protected bool _accessible;

        public bool IsAccessible
        {
            get; protected set;
        }

        public virtual void Setup(int tabIdx)
        {
            _tabIdx = tabIdx;

            // A legacy Text label takes precedence over the TextMeshPro one. If the label carries
            // a LocalizedText, that component is given the tag; otherwise the localized string is
            // written directly. An empty tag leaves the label as it is.
            if (tabNameText)
            {
                // Looked up once and reused on later Setup calls.
                if (_localizedName == null)
                {
                    _localizedName = tabNameText.GetComponent<LocalizedText>();
                }

                if (!String.IsNullOrEmpty(tabNameTag))
                {
                    if (_localizedName != null)
                    {
                        _localizedName.SetLocalizedId(tabNameTag);
                    }
                    else
                    {
                        tabNameText.text = LocalizationManager.Instance.TryGetLocalizedText(tabNameTag);
                    }
                }
            }
            else if (tabNameTextTPro)
            {
                if (_localizedName == null)
                {
                    _localizedName = tabNameTextTPro.GetComponent<LocalizedText>();
                }

                if (!String.IsNullOrEmpty(tabNameTag))
                {
                    if (_localizedName != null)
                    {
                        _localizedName.SetLocalizedId(tabNameTag);
                    }
                    else
                    {
                        tabNameTextTPro.text = LocalizationManager.Instance.TryGetLocalizedText(tabNameTag);
                    }
                }
            }
        }

        public virtual void OnResetTab() { }
        public virtual void OnCloseParentMenu(bool discardChanges) { }

        public virtual void SetHighlight(bool hlState)
        {
            highlightRoot.SetActive(hlState);
            displayPanel.SetActive(hlState);
        }

        public virtual void SetAccessState(bool value)
        {
            IsAccessible = value;
            gameObject.SetActive(value);

            // Turning access off also hides the highlight and the content panel; turning it on
            // leaves them for the next SetHighlight call.
            if (!value)
            {
                highlightRoot.SetActive(false);
                displayPanel.SetActive(false);
            }
        }

        public virtual void OnMouseSelect()
        {
            if (OnSelect != null)
            {
                OnSelect(_tabIdx);
            }
        }
    }
}
