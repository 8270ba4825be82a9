/*
 * Generic custom-parameter menu: it groups every serialised modifiable parameter into lists by
 * host tag, shows one tab per list and, for the current list, one row per parameter chosen by its
 * concrete type. OnActivate backs out when no custom mode is requested or no parameters exist;
 * otherwise it parses the parameters, builds the tabs and selects the first list. Setting
 * CurrentList highlights the matching tab and rebuilds the rows, destroying the previous ones.
 * CustomParamList holds one category's parameters without duplicates.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using TalviNix.CustomParameters;

namespace TalviNix.UI
{
	public class CustomParametersMenu : SimpleMenu<CustomParametersMenu>
	{
		[Header("Prefabs")]
		public CustomParamEntryBool menuEntryBoolPrefab;
		public CustomParamEntryFloat menuEntryFloatPrefab;
		public CustomParamEntryInt menuEntryIntPrefab;
		public CustomParamsTab menuTabPrefab;

		[Header("References")]
		public RectTransform entriesParent;
		public RectTransform tabsParent;

		private List<CustomParamsTab> _tabs;
		private List<ICustomParamEntry> _entries;
		private List<ISerialisedModifiableParam> _modifiableParams;

		private List<CustomParamList> _paramLists;


		private int _selectedTabIdx;

		private CustomParamList _currentList;
		public CustomParamList CurrentList
		{
			get { return _currentList; }
			set
			{
				// Assigning the current list again does nothing, so the rows are not rebuilt.
				if(_currentList == value) return;

				_currentList = value;
				foreach(var tab in _tabs)
				{
					tab.Highlighted = _currentList == tab.AttatchedList;
				}

				RefreshParamList();
			}
		}

		protected override void Awake()
		{
			base.Awake();

			// Prefabs stay hidden; each clone activates itself in its Initialise or
			// InitialiseEntry method.
			menuEntryBoolPrefab.gameObject.SetActive(false);
			menuEntryFloatPrefab.gameObject.SetActive(false);
			menuEntryIntPrefab.gameObject.SetActive(false);
			menuTabPrefab.gameObject.SetActive(false);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if(_modifiableParams == null) _modifiableParams = GameManagers.CustomParams.SerialisedModifiables;

			if(!GameManagers.ModeManager.RequestCustomMode || _modifiableParams == null || _modifiableParams.Count == 0)
			{
				OnBackPressed();
				return;
			}

			// This runs on every activation; AddParamToList skips parameters already listed, and
			// the tabs are destroyed and recreated.
			ParseTheParams();
			RefreshTabsList();
			CurrentList = _paramLists[0];
		}

		private void RefreshParamList()
		{
			if(_entries == null)
			{
				_entries = new List<ICustomParamEntry>();
			}
			else
			{
				foreach(var entry in _entries)
				{
					entry.DestroyThis();
				}
				_entries.Clear();
			}

			foreach(var modifiableParam in CurrentList.Parameters)
			{
				ICustomParamEntry spawnedEntry = null;
				// Exact type comparison, so subclasses of these types get no row.
				if(modifiableParam.GetType() == typeof(SerialisedModifiableBool))
				{
					spawnedEntry = Instantiate(menuEntryBoolPrefab, entriesParent);
				}
				else if(modifiableParam.GetType() == typeof(SerialisedModifiableFloat))
				{
					spawnedEntry = Instantiate(menuEntryFloatPrefab, entriesParent);
				}
				else if(modifiableParam.GetType() == typeof(SerialisedModifiableInt))
				{
					spawnedEntry = Instantiate(menuEntryIntPrefab, entriesParent);
				}

				if(spawnedEntry != null)
				{
					spawnedEntry.InitialiseEntry(modifiableParam);
					_entries.Add(spawnedEntry);
				}
			}

			AutoSelect(true);
		}

		public override void AutoSelect(bool state)
		{
			if(_entries != null)
			{
				for( int i = 0; i < _entries.Count; ++i )
				{
					if(EventSystem.current.currentSelectedGameObject == _entries[i].GetSelectable().gameObject) break;
				}

				// Focus goes to the first row's selectable control.
				_entries[0].GetSelectable().Select();
			}
		}

		private void RefreshTabsList()
		{
			if(_tabs == null)
			{
				_tabs = new List<CustomParamsTab>();
			}
			else
			{
				foreach(var entry in _tabs)
				{
					Destroy(entry.gameObject);
				}
				_tabs.Clear();
			}

			foreach(var modifiableTab in _paramLists)
			{
				var spawnedTab = Instantiate(menuTabPrefab, tabsParent);
				spawnedTab.Initialise(modifiableTab);
				_tabs.Add(spawnedTab);
			}
		}

		public void NavigateTab(int direction)
		{
			// Adding twice the count keeps the sum positive before the modulo: with 3 tabs at
			// index 0 and direction -1, (6 + 0 - 1) % 3 = 2 wraps to the last tab.
			_selectedTabIdx = (_tabs.Count * 2 + _selectedTabIdx + direction) % _tabs.Count;

			SelectTab(_selectedTabIdx);
		}

		public void SelectTab(int tabIdx)
		{
			_selectedTabIdx = tabIdx;
			// Rows are rebuilt here even when the same tab is chosen again, since the setter skips
			// unchanged lists.
			CurrentList = _paramLists[tabIdx];
			RefreshParamList();
		}

		private void ParseTheParams()
		{
			if(_modifiableParams == null) return;

			foreach(var param in _modifiableParams)
			{
				var myParamList = GetParamListFor(param);
				myParamList.AddParamToList(param);
			}
		}


		private CustomParamList GetParamListFor(ISerialisedModifiableParam param)
		{
			if(_paramLists == null)
			{
				_paramLists = new List<CustomParamList>();
			}

			foreach(var cusPar in _paramLists)
			{
				// Uses Contains, so a host tag that is a substring of an existing category name
				// joins that category instead of creating a new one.
				if(cusPar.CategoryName.Contains(param.HostNameTag))
				{
					return cusPar;
				}
			}

			var newParamList = new CustomParamList(param.HostNameTag);
			_paramLists.Add(newParamList);
			return newParamList;
		}
	}

	public class CustomParamList
	{
		private List<ISerialisedModifiableParam> _parameters;
		private string _categoryName;

		public List<ISerialisedModifiableParam> Parameters { get { return _parameters;  } }
		public string CategoryName { get { return _categoryName; } }

		public CustomParamList(string categoryName)
		{
			_parameters = new List<ISerialisedModifiableParam>();
			_categoryName = categoryName;
		}

		public void AddParamToList(ISerialisedModifiableParam param)
		{
			// A parameter already present is not added twice.
			if(!_parameters.Contains( param ))
			{
				_parameters.Add( param );
			}
		}
	}
}
