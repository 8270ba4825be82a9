/*
 * Menu row for one boolean custom parameter: it shows the field tag and a tick mark, and BtnSubmit
 * flips the value. InitialiseEntry must run first because it stores the parameter that BtnSubmit
 * toggles.
 */
using UnityEngine;
using UnityEngine.UI;
using TalviNix.CustomParameters;

namespace TalviNix.UI
{
	public class CustomParamEntryBool : MonoBehaviour, ICustomParamEntry
	{
		[Header("Reference")]
		public Text paramName;
		public GameObject buttonTick;
		public Button selectableButton;

		private SerialisedModifiableBool modifiableBool;

		public void InitialiseEntry(ISerialisedModifiableParam serialisedModifiableParam)
		{
			modifiableBool  = (SerialisedModifiableBool)serialisedModifiableParam;
			paramName.text = modifiableBool.FieldNameTag;

			buttonTick.SetActive(modifiableBool.Value);

			gameObject.SetActive(true);
		}

		public void BtnSubmit()
		{
			// The tick is set from the negated current value before the flip, so it ends up
			// matching the new value.
			buttonTick.SetActive(!modifiableBool.Value);

			modifiableBool.Value = !modifiableBool.Value;
		}

		public void DestroyThis()
		{
			Destroy(gameObject);
		}

		public Selectable GetSelectable()
		{
			return selectableButton;
		}
	}
}
