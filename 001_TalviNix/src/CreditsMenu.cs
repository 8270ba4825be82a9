/*
 * Scrolls the credits upward while fading them by curves, and fires onPosReached once when
 * progress passes posEventValue.
 */
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TalviNix
{
	public class CreditsMenu : TalviNix.UI.SimpleMenu<CreditsMenu>
	{
		public GrandTextMesh grandText;
		[Space]
		public RectTransform parentRect;
		public RectTransform childRect;
		[Space]
		public float duration;
		[Space]
		public CanvasGroup fadeCanvas;
		public AnimationCurve fadeCurve;
		public AnimationCurve scrollCurve;
		
		public bool startWhenEnabled = true;

		[ReadOnly]
		public float pos;

		public UnityEvent onPosReached;
		
		public float posEventValue = 1.5f;
		private bool _posReached;

		public override void OnActivate()
		{
			base.OnActivate();
			
			pos = 0.0f;
			_posReached = false;
			grandText.Setup(0);
			grandText.RefreshString();
			_SetChildNormalizedPosition(0.0f);
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			// pos grows by 1 every duration seconds; with duration 20 and posEventValue 1.5,
			// onPosReached fires about 30 seconds in, once only because of _posReached.
			pos += (1.0f / duration) * Time.deltaTime;
			fadeCanvas.alpha = fadeCurve.Evaluate(pos);
			
			_SetChildNormalizedPosition(scrollCurve.Evaluate(pos));

			if (pos >= posEventValue && !_posReached)
			{
				_posReached = true;
				onPosReached.Invoke();
			}
		}

		private void _SetChildNormalizedPosition(float pos)
		{
			// Maps 0 to a Y of minus the child's height, below its resting place, and 1 to a Y of
			// 0; LerpUnclamped lets curve values outside 0..1 move past either end.
			childRect.localPosition = childRect.anchoredPosition.WithY(Mathf.LerpUnclamped(-childRect.rect.height, 0 ,pos));
		}
	}
}
