/*
 * Sets up a canvas's render mode and scale for the current aspect ratio. Canvas setup waits for
 * the Menu's activation when a Menu exists, and otherwise runs in Start. A resolution change only
 * refreshes the width-or-height match.
 */
using TalviNix;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TalviNix
{
	public class UICameraCanvas : MonoBehaviour
	{
		public bool globalUICamera = false;
		private Canvas _canvas;
		private CanvasScaler _scaler;
		private float _aspect;
		private bool _checkCanvas;

		private void Awake()
		{
			_canvas = GetComponent<Canvas>();
			_scaler = GetComponent<CanvasScaler>();
			var menu = GetComponent<Menu>();
			if(menu)
			{
				menu.OnActivated += _CheckCanvas;
			}
			else
			{
				_checkCanvas = true;
			}
			if (PlatformManager.Instance)
			{
				PlatformManager.Instance.GameSettings.resolution.OnValueChanged += _OnResChange;
			}
		}

		private void Start()
		{
			_CheckScale(true);
			if (_checkCanvas)
			{
				_CheckCanvas();
			}
		}

		void _OnResChange()
		{
			_CheckScale(false);
		}

		/// <summary>
		/// An aspect of 1.77 or more (1920x1080 is about 1.777) matches height, and narrower
		/// screens such as 1280x1024 (1.25) match width. With bypassScaler set, the scale factor is
		/// computed directly and written to the canvas. Otherwise, only the scaler's match value is
		/// set.
		/// </summary>
		void _CheckScale(bool bypassScaler)
		{
			_aspect = (float)Screen.width / Screen.height;
			if(_scaler)
			{
				if(bypassScaler)
				{
					float factor;
					UICanvasScaler.HandleScaleWithScreenSize(_scaler.referenceResolution, (_aspect >= 1.77) ? 1 : 0, out factor);
					_canvas.scaleFactor = factor;
				}
				else
				{
					_scaler.matchWidthOrHeight = (_aspect >= 1.77) ? 1f : 0f;
				}
			}
		}

		/// <summary>
		/// A UI camera is assigned only when the canvas has none. The plane distance puts the
		/// canvas just past the camera's near clip plane.
		/// </summary>
		void _CheckCanvas()
		{
			if (globalUICamera)
			{
				_canvas.renderMode = RenderMode.ScreenSpaceCamera;
				if (_canvas.worldCamera == null && VideoManager.Instance && VideoManager.Instance.UICamera != null)
				{
					_canvas.worldCamera = VideoManager.Instance.UICamera.Camera;
					_canvas.worldCamera.depth = 1; //Ugly, but nessecary to ensure the canvas lies on top of the UI Camera.
					_canvas.planeDistance = _canvas.worldCamera.nearClipPlane + 0.1f;
				}
			}
			else
			{
				_canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			}

			_CheckScale(false);
		}
	}
}
