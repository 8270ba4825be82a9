/*
 * Tabbed menu that owns a list of CustomGameMenuTab objects and tracks which one is highlighted.
 * The selected index is static, so it survives between openings, and Show(int) can preset it
 * before the menu shows. On activation each tab is set up with its list index and its OnSelect is
 * routed back here. Back closes the tabs with true; submit closes them with false and then closes
 * the menu. OnMenuClose fires whenever the menu deactivates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.EventSystems;

namespace TalviNix.UI
{
	public class CustomGameMenu : SimpleMenu<CustomGameMenu>, IMenuTabHandler
	{
		[Header("References")]
		public List<CustomGameMenuTab> tabs;
        public UIButton exitButtonListener = null;
        public UIButton applyButtonListener = null;

        /// <summary>
        /// Shared by all instances; RevertCurrentTab also reads it to pick the tab to reset.
        /// </summary>
        static int _selectedTab = 0;

        #region Properties
        public int SelectedTabIdx { get { return _selectedTab; } }

		/// <summary>
		/// While true, OnChangeTab ignores requests, so the selected tab cannot move.
		/// </summary>
		public bool FreezeSelection { get; set; }
		#endregion

		// Parent Menu Events
		public System.Action OnMenuClose;

		public static void Show(int startingTab)
		{
			_selectedTab = startingTab;
			Show();
		}

		protected override void Awake()
		{
			base.Awake();

			FreezeSelection = false;

			// Register as parent for menu tabs
			for (int i = tabs.Count - 1; i >= 0; --i)
				tabs[i].ParentMenu = this;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			for (int i = 0; i < tabs.Count; ++i)
			{
				tabs[i].Setup(i);
				tabs[i].OnSelect += _OnExternalSelect;
			}

			_RefreshSelectables();
            _RefreshTabSelection();
        }

		public void RefreshSelectables()
		{
			_RefreshSelectables();
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
			for (int i = 0; i < tabs.Count; ++i)
			{
				tabs[i].OnCloseParentMenu(true);
			}
		}

		public virtual void RevertCurrentTab()
		{
			tabs[_selectedTab].OnResetTab();
		}

        public virtual void OnSubmit()
        {
            for (int i = 0; i < tabs.Count; ++i)
            {
                tabs[i].OnCloseParentMenu(false);
            }
			Menu<CustomGameMenu>.Close();
        }

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			if (OnMenuClose != null)
				OnMenuClose();
		}

		#region Control Management

		void _RefreshTabSelection()
		{
			for (int i = 0; i < tabs.Count; ++i)
			{
				// Highlights only the tab whose TabIdx equals the selection, then auto-selects a
				// control unless input is in mouse mode.
				tabs[i].SetHighlight(_selectedTab == tabs[i].TabIdx);
			}
            AutoSelect(MenuManager.CurrentInputMode != MenuManager.InputMode.Mouse);
        }

        public override void AutoSelect(bool state)
        {
            base.AutoSelect(state);
        }

        void _OnExternalSelect(int selectedTab)
		{
			_selectedTab = selectedTab;
			_RefreshTabSelection();
		}

		public void OnChangeTab(int direction)
		{
			if (direction == 0 || FreezeSelection)
				return;
			// Wraps around: with 3 tabs, selection 0 and direction -1 give (3 + 0 - 1) % 3 = 2.
			_selectedTab = (tabs.Count + _selectedTab + direction) % tabs.Count;
			_RefreshTabSelection();
		}

		#endregion
	}
}
