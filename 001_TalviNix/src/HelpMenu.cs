/*
 * Shows a help menu whose pages are the menuTabs objects that carry an IMenuTab component, with
 * one page highlighted at a time and a "current / total" counter. Awake builds the tab list once
 * and OnActivate refreshes the highlight. ChangeTab steps through the tabs unless FreezeSelection
 * is set, and OnDeactivate tells every tab that the menu closed.
 */
using System.Collections.Generic;
using TalviNix.UI;
using TMPro;
using UnityEngine;

namespace TalviNix
{
    public class HelpMenu : SimpleMenu<HelpMenu>, IMenuTabHandler
    {
        public TMP_Text tabIndexText;
        [Space] 
        public GameObject[] menuTabs;

        private List<IMenuTab> _tabs;

        public int SelectedTabIdx { get; protected set; }
        public bool FreezeSelection { get; set; }
        
        
        protected override void Awake()
        {
            base.Awake();

            int cur = 0;
            _tabs = new List<IMenuTab>();
            for(int i = 0; i < menuTabs.Length; i++)
            {
                // Objects without an IMenuTab are skipped and use up no index, so tab indices stay
                // contiguous from 0 even when menuTabs has gaps.
                IMenuTab t = menuTabs[i].GetComponent<IMenuTab>();
                if (t != null)
                {
                    t.Setup(cur++);
                    _tabs.Add(t);
                }
            }

            SelectedTabIdx = 0;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            _RefreshTabSelection();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            for (int i = 0; i < _tabs.Count; i++)
            {
                _tabs[i].OnCloseParentMenu(true);
            }
        }

        private void _RefreshTabSelection()
        {
            // The counter is 1-based: the first of 5 tabs reads "1 / 5".
            tabIndexText.text = $"{SelectedTabIdx + 1} / {_tabs.Count}";
            for (int i = 0; i < _tabs.Count; i++)
            {
                _tabs[i].SetHighlight(_tabs[i].TabIdx == SelectedTabIdx);
            }
        }

        public void ChangeTab(int direction)
        {
            if (FreezeSelection)
                return;
            
            // Wraps both ways: with 3 tabs, index 0 and direction -1 give (0 - 1 + 3) % 3 = 2.
            SelectedTabIdx = (SelectedTabIdx + direction + _tabs.Count) % _tabs.Count;
            _RefreshTabSelection();
        }
    }
}
