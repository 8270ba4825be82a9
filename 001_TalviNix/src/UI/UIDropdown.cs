/*
 * Builds a hover- or focus-driven list of options at startup and opens or closes it with tween
 * animations. Awake creates one entry per configured DropdownEntry and collects their buttons.
 * Pointer enter and selection open the list, pointer exit closes it, and Update closes it once UI
 * focus moves to anything other than this object or one of those buttons. _dropdownOpen guards
 * both directions, so repeated events never replay a tween.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix.UI
{
	public class UIDropdown : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IPointerUpHandler
	{
		[Header("References")]
		public TweenAnimator tweenAnimatorOpen;
		public TweenAnimator tweenAnimatorClose;
		public RectTransform optionsScalableParent;
		[Header("DropdownPrefab")]
		public UIDropdownEntry dropdownPrefab;
		
		[Header("Parameters")]
		public List<DropdownEntry> dropdownEntries;

		private bool _dropdownOpen;

		private List<Button> _dropButtons = new List<Button>();

		private void Awake()
		{
			for (int i = 0; i < dropdownEntries.Count; i++)
			{
				// Each entry gets its label id and the UnityEvent it will invoke, and its button
				// is kept for navigation and focus checks.
				UIDropdownEntry newEntry = Instantiate(dropdownPrefab, optionsScalableParent);
				newEntry.SetName(dropdownEntries[i].localizedId);
				newEntry.RegisterEvents(dropdownEntries[i].OnSubmit);				
				
				_dropButtons.Add(newEntry.button);
			}
			
			// Hides the object the entries were cloned from.
			dropdownPrefab.gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			CloseOptions();
			
			// Resets the options parent to zero height so the list starts collapsed when it is
			// enabled again.
			optionsScalableParent.localScale = new Vector3(1,0,1);

		}

		void Update()
		{
			if (!_dropdownOpen)
			{
				return;
			}

			if (EventSystem.current.currentSelectedGameObject == this.gameObject)
			{
				return;
			}
			
			for (int i = 0; i < _dropButtons.Count; i++)
			{
				if (_dropButtons[i].gameObject == EventSystem.current.currentSelectedGameObject)
				{
					return;
				}
			}
			
			CloseOptions();
		}

		public void OpenOptions()
		{
			if (_dropdownOpen)
			{
				return;
			}
			
			tweenAnimatorOpen.Play(false);

			foreach (Button dropButton in _dropButtons)
			{
				// While the list is open, its options can be reached by keyboard or gamepad
				// navigation.
				dropButton.navigation = new Navigation
				{
					mode = Navigation.Mode.Automatic
				};
			}

			_dropdownOpen = true;
		}

		public void CloseOptions()
		{
			if (!_dropdownOpen)
			{
				return;
			}
			
			tweenAnimatorClose.Play(false);
			
			_dropdownOpen = false;
			
			foreach (var dropButton in _dropButtons)
			{
				// Closed options are taken out of navigation, and OnPointerExit(null) clears any
				// lingering hover state on each button.
				dropButton.navigation = new Navigation
				{
					mode = Navigation.Mode.None
				};

				dropButton.OnPointerExit(null);
			}
		}

		public void ToggleOptions()
		{
			if (!_dropdownOpen)
			{
				OpenOptions();
			}
			else
			{
				CloseOptions();
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			OpenOptions();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			CloseOptions();
		}

		public void OnSelect(BaseEventData eventData)
		{
			OpenOptions();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
		}

		[System.Serializable]
		public struct DropdownEntry
		{
			public string localizedId;
			public UnityEvent OnSubmit;
		}
	}
}
