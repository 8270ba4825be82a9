/*
 * Tab bar controller for a menu. It links each UIMenuTabPage back to itself, picks a starting tab
 * on Show, and moves the selection with OnChangeTab or a page's OnSelect event. It then highlights
 * the selected page and asks the menu to auto-select unless input is mouse. Pages turned off
 * through SetTabAccess are skipped.
 */
using TalviNix.UI;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class UIMenuTab : MonoBehaviour, IMenuTabHandler
    {
        public GameObject navigationRoot;
        public List<UIMenuTabPage> tabs;

        /// <summary>
        /// Static, so every UIMenuTab shares one selected index, and Show resets it for all of
        /// them.
        /// </summary>
        private static int _selectedTab = 0;

        private Menu _menu;
        public int SelectedTabIdx { get { return _selectedTab; } }

        public bool FreezeSelection { get; set; }

        public Menu Menu { get { return _menu; } }

        protected virtual void Awake()
        {
            _menu = GetComponent<Menu>();
            FreezeSelection = false;

            for (int i = tabs.Count - 1; i >= 0; i--)
            {
                tabs[i].ParentMenu = this;
            }
        }

        /// <summary>
        /// Matches the page by GameObject name, taking the first match only; an unknown name still
        /// triggers the recount. The navigation root stays visible only when more than one page is
        /// accessible, unless keepNaviagtion is true.
        /// </summary>
        public void SetTabAccess(string name, bool value, bool keepNaviagtion = false)
        {
            UIMenuTabPage tab = tabs.Find(t => t.name == name);
            if (tab != null)
            {
                tab.SetAccessState(value);
            }

            if (navigationRoot != null && keepNaviagtion == false)
            {
                int accesibleTabs = 0;
                tabs.ForEach(t => { if (t.IsAccessible) accesibleTabs++; });

                navigationRoot.gameObject.SetActive(accesibleTabs > 1);
            }
        }

        public void Show(int startingTab = -1)
        {
            // Without a starting tab, the first active page is chosen. Each active page gets its
            // list position as TabIdx, which the highlight check compares against.
            _selectedTab = -1;

            if (startingTab != -1)
            {
                _selectedTab = startingTab;
            }

            for (int i = 0; i < tabs.Count; i++)
            {
                if (tabs[i].gameObject.activeSelf)
                {
                    if (_selectedTab == -1)
                    {
                        _selectedTab = i;
                    }

                    tabs[i].Setup(i);
                    tabs[i].OnSelect += _OnExternalSelect;
                }
            }

            _RefreshTabSelection();
        }

        public void RefreshSelectables()
        {
            _menu.RefreshSelectables();
            _menu.AutoSelect(MenuManager.CurrentInputMode != MenuManager.InputMode.Mouse);
        }

        public void Hide()
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                if (tabs[i].gameObject.activeSelf)
                {
                    tabs[i].OnCloseParentMenu(true);
                }
            }
        }

        /// <summary>
        /// Needs a valid selected index, so call it after Show.
        /// </summary>
        public virtual void RevertCurrentTab()
        {
            tabs[_selectedTab].OnResetTab();
        }

        private void _RefreshTabSelection()
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                if (tabs[i].gameObject.activeSelf)
                {
                    tabs[i].SetHighlight(_selectedTab == tabs[i].TabIdx);
                }
            }

            if (_menu)
            {
                _menu.AutoSelect(MenuManager.CurrentInputMode != MenuManager.InputMode.Mouse);
            }
        }

        private void _OnExternalSelect(int selectedTab)
        {
            _selectedTab = selectedTab;
            _RefreshTabSelection();
        }

        public void OnChangeTab(int direction)
        {
            if (direction == 0 || FreezeSelection)
            {
                return;
            }

            int prevSelectedTab = _selectedTab;

            // Jump to the next active tab
            do
            {
                // Adding tabs.Count keeps a step back from 0 non-negative: with 4 tabs, 0 plus -1
                // becomes 3. The loop passes over inactive pages and needs at least one active
                // page to stop.
                _selectedTab = (tabs.Count + _selectedTab + direction) % tabs.Count;
            } while (!tabs[_selectedTab].gameObject.activeSelf);

            if (prevSelectedTab != _selectedTab)
            {
                _RefreshTabSelection();
            }
        }
    }
}
