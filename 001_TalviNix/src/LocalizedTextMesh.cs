/*
 * Fills a TextMesh with the text that LocalizationManager returns for localizedStringID, and can
 * swap in the manager's fallback font. It then raises OnLocalizeText. Start localizes only once,
 * and only when an ID is set.
 */
using UnityEngine;

namespace TalviNix
{
	public class LocalizedTextMesh : LocalizedText
	{
		private TextMesh _textMesh = null;

		private void Start() {
			if (!_localized && !string.IsNullOrEmpty(localizedStringID)) {
				Localize();
			}
		}

		public override void Localize() {
			if (_textMesh == null) {
				_textMesh = GetComponent<TextMesh>();
			}
			// With no TextMesh attached, the error is logged and the mesh is marked localized, so
			// Start will not retry.
			if (_textMesh == null) {
				Print("no Text component attached!");
				_localized = true;
				return;
			}

			// An empty ID blanks the text but leaves _localized false and raises no callback.
			if (string.IsNullOrEmpty(localizedStringID)) {
				_textMesh.text = string.Empty;
				return;
			}

			_textMesh.text = LocalizationManager.Instance.TryGetLocalizedText(localizedStringID);
			if (useFallbackFont && LocalizationManager.Instance.FallbackFont) {
				_textMesh.font = LocalizationManager.Instance.FallbackFont;
			}

			if (OnLocalizeText != null) {
				OnLocalizeText();
			}

			_localized = true;
		}

		public override void SetColor(Color color) {
			if (_textMesh == null) {
				_textMesh = GetComponent<TextMesh>();
			}
			if (_textMesh == null) {
				Print("no Text component attached!");
				return;
			}
			_textMesh.color = color;
		}

		private void Print(string error) {
			Debug.LogError("[LOCALIZED TEXTMESH] [" + name + "] " + error);
		}
	}
}
