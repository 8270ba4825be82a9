/*
 * Runs a tabbed controls settings menu. OnActivate sets each tab up with its index and subscribes
 * to its OnSelect. A tab's own selection and OnChangeTab both change the shared static index, and
 * both go through _RefreshTabSelection, which highlights the tab whose TabIdx matches.
 * FreezeSelection blocks both of those ways of switching. Back and submit notify every tab through
 * OnCloseParentMenu, passing true on back and false on submit.
 */
using System;
using System.Collections.Generic;
using Rewired;
using TalviNix.Game;
using TalviNix.UI;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class ControlsSettingsMenu : SimpleMenu<ControlsSettingsMenu>, IMenuTabHandler
	{
		public List<ControllerSettingsMenuTab> tabs;

		public UIButton exitButtonListener;
		public UIButton applyButtonListener;

		/// <summary>
		/// Static, which lets the static Show(startingTab) set it even when no instance is open;
		/// the next _RefreshTabSelection reads it.
		/// </summary>
		private static int _selectedTab;
		public int SelectedTabIdx => _selectedTab;
		public bool FreezeSelection { get; set; }


		public static void Show(int startingTab)
		{
			_selectedTab = startingTab;
			if (IsOpen())
			{
				Instance._RefreshTabSelection();
			}
			else
			{
				Show();
			}
		}

		protected override void Awake()
		{
			base.Awake();
			
			FreezeSelection = false;
			for (int i = tabs.Count - 1; i >= 0; i--)
			{
				tabs[i].ParentMenu = this;
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			for (var i = 0; i < tabs.Count; i++)
			{
				tabs[i].Setup(i);
				tabs[i].OnSelect += _OnExternalSelect;
			}

			_RefreshSelectables();
			_RefreshTabSelection();
		}

		public override void OnBackPressed()
		{
			if (CanClose)
			{
				base.OnBackPressed();
				for (var i = 0; i < tabs.Count; i++)
				{
					tabs[i].OnCloseParentMenu(true);
				}
			}
		}

		public virtual void RevertCurrentTab()
		{
			tabs[_selectedTab].OnResetTab();
		}
		
		public virtual void OnSubmit()
		{
			for (var i = 0; i < tabs.Count; i++)
			{
				tabs[i].OnCloseParentMenu(false);
			}

			Close();
		}
		public Action OnMenuClose;

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			OnMenuClose?.Invoke();
		}

		private void _RefreshTabSelection()
		{
			for (int i = 0; i < tabs.Count; i++)
			{
				tabs[i].SetHighlight(_selectedTab == (tabs[i].TabIdx));
			}

			// Selection is applied automatically only when the current input mode is not mouse.
			AutoSelect(MenuManager.CurrentInputMode != MenuManager.InputMode.Mouse);
		}

		public override void AutoSelect(bool state)
		{
			base.AutoSelect(state);
		}

		private void _OnExternalSelect(int selectedTab)
		{
			if (FreezeSelection)
				return;

			_selectedTab = selectedTab;
			_RefreshTabSelection();
		}

		public void OnChangeTab(int direction)
		{
			if (direction == 0 || FreezeSelection)
				return;

			// Adding tabs.Count keeps the sum non-negative before the modulo, so stepping wraps
			// both ways: with 4 tabs, index 0 and direction -1 give (4 + 0 - 1) % 4 = 3.
			_selectedTab = (tabs.Count + _selectedTab + direction) % tabs.Count;
			_RefreshTabSelection();
		}
	}
}
