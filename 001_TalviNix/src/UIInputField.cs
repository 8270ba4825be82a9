/*
 * Input field that ignores pointer clicks. On submit, it ends editing and hides its own game
 * object.
 */
using TalviNix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix
{
	public class UIInputField : InputField
	{
		public override void OnPointerClick(PointerEventData eventData)
		{
			//Do nothing
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
		}

		public override void OnSubmit(BaseEventData eventData)
		{
			DeactivateInputField();

			gameObject.SetActive(false);
		}
	}
}
