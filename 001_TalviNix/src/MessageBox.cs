/*
 * A fading message box with a main line and a sub-line that hides itself after a given time. Show
 * stops this menu's coroutines if it is active, fades in and starts a hide countdown, so each Show
 * restarts the countdown. SetMessage and SetSubMessage either set a localization ID and call
 * Localize, or write raw text. Both do nothing when no instance exists.
 */
using System.Collections;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix {
	public class MessageBox : FadeMenu<MessageBox> {
		#region Variables
		public LocalizedText message;
		public LocalizedText subMessage;

		private Coroutine _hideCoroutine;
		private Text _messageText;
		private Text _subMessageText;
		#endregion

		#region Installation
		protected override void Awake() {
			base.Awake();

			_messageText = message.GetComponent<Text>();
			_subMessageText = subMessage.GetComponent<Text>();

			// Both texts start empty until a Set call fills them.
			_messageText.text = "";
			_subMessageText.text = "";
		}
		#endregion

		#region Helpers
		public static void Show(float time) {
			if(Menu<MessageBox>.Instance && Menu<MessageBox>.Instance.IsActive) {
				Menu<MessageBox>.Instance.StopAllCoroutines();
			}

			FadeIn();
			Instance._TimedHide(time);
		}

		public static void SetMessage(string msg, bool localized = true) {
			if(Instance) {
				if(localized) {
					Instance.message.localizedStringID = msg;
					Instance.message.Localize();
				} else {
					Instance._messageText.text = msg;
				}
			}
		}

		public static void SetSubMessage(string msg, bool localized = true) {
			if(Instance) {
				if(localized) {
					Instance.subMessage.localizedStringID = msg;
					Instance.subMessage.Localize();
				} else {
					Instance._subMessageText.text = msg;
				}
			}
		}

		/// <summary>
		/// Stops any pending hide, so only the latest countdown can fade the box out.
		/// </summary>
		private	void _TimedHide(float t) {
			if(_hideCoroutine != null) {
				StopCoroutine(_hideCoroutine);
			}

			_hideCoroutine = StartCoroutine(_Hide(t));
		}

		/// <summary>
		/// Uses real time, so the countdown runs even when the game's time scale is changed.
		/// </summary>
		private IEnumerator _Hide(float time) {
			yield return new WaitForSecondsRealtime(time);

			_hideCoroutine = null;

			FadeOut();
		}
		#endregion
	}
}
