/*
 * Shows one objective line: the text and completed graphic start hidden, Activate reveals the text
 * under a localized id, and Complete reveals the graphic.
 */
using UnityEngine;
using UnityEngine.UI;
using TalviNix;
using TalviNix.UI;

namespace TalviNix
{
	public class PlayerObjectivePanel : MonoBehaviour {
		public LocalizedText text;
		public GameObject completedGraphic;

		// Use this for initialization
		void Awake () {
			if( text )
				text.gameObject.SetActive(false);

			if( completedGraphic )
				completedGraphic.SetActive(false);
		}

		public void Activate(string textId)	{
			// A null or empty id leaves the text hidden.
			if( text && !string.IsNullOrEmpty(textId) ) {
				text.gameObject.SetActive(true);
				text.SetLocalizedId(textId);
			}
		}

		public void Complete() {
			if( completedGraphic )
				completedGraphic.SetActive(true);
		}
	}
}
