/*
 * Shows and hides a panel through its CanvasGroup's alpha, raycast blocking and interactability,
 * without deactivating the object. Setting IsOpen applies this and runs the open or close
 * callback. Toggle and Awake go through the same setter.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;
using System;

namespace TalviNix
{
	[RequireComponent(typeof(CanvasGroup))]
	public class UIPanel : MonoBehaviour
	{
		public string activateAction; //The Rewired action id to test
		private Animator _animator;
		private CanvasGroup _canvasGroup;

		public GameObject defaultSelected;
		private bool _open;

		public Action OnPanelOpen;
		public Action OnPanelClosed;

		private Player _inputPlayer;

		public Animator Animator
		{
			get{
				if (_animator == null)
				{
					_animator = GetComponent<Animator>();
				}
				return _animator;
			}
		}

		public CanvasGroup CanvasGroup
		{
			get{
				if (_canvasGroup == null)
				{
					_canvasGroup = GetComponent<CanvasGroup>();
				}
				return _canvasGroup;
			}
		}

		public bool IsOpen
		{
			get {return _open;}
			// Runs on every assignment, even when the value does not change, so callbacks can fire
			// repeatedly. Opening selects defaultSelected before OnPanelOpen runs.
			set
			{
				if(value)
				{
					CanvasGroup.alpha = 1;
					CanvasGroup.blocksRaycasts = true;
					CanvasGroup.interactable = true;
					SelectItem(defaultSelected);
					if(OnPanelOpen != null)
					{
						OnPanelOpen();
					}
				}
				else
				{
					CanvasGroup.alpha = 0;
					CanvasGroup.blocksRaycasts = false;
					CanvasGroup.interactable = false;
					if(OnPanelClosed != null)
					{
						OnPanelClosed();
					}
				}
				_open = value;
			}
		}

		public void SelectItem(GameObject item)
		{
			if(item == null) {return;}
			EventSystem.current.SetSelectedGameObject(item, null);
		}

		/// <summary>
		/// Starts closed and snaps the panel to its anchor.
		/// </summary>
		private void Awake()
		{
			IsOpen = false;
			var rectTransform = GetComponent<RectTransform>();
			rectTransform.anchoredPosition = Vector2.zero;
			_inputPlayer = null;
		}

		public void Toggle()
		{
			IsOpen = !IsOpen;
		}

		/// <summary>
		/// A group fading in does not count as visible until its alpha passes 0.95.
		/// </summary>
		public bool IsVisible()
		{
			return CanvasGroup.alpha > 0.95;
		}

		/// <summary>
		/// Only "Quit" is handled, and any other name is ignored.
		/// </summary>
		public void GameEvent(string name)
		{
			switch(name){
				case "Quit":
					Application.Quit();
				break;
			}
		}

		private void Update()
		{
			if( _inputPlayer != null
				&& !IsOpen
				&& activateAction != "" 
				&& _inputPlayer.GetButton(activateAction) )
			{
				IsOpen = true;
			}
		}
	}
}
