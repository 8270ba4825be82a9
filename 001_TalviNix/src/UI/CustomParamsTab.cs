/*
 * Tab for one parameter category: Initialise shows the category name, stores the list the menu
 * compares against CurrentList, and activates the object. Highlighted only stores a flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
	public class CustomParamsTab : MonoBehaviour
	{
		[Header("References")]
		public Text tabName;

		private bool _hiLight;
		public bool Highlighted
		{
			get { return _hiLight; }
			set
			{
				_hiLight = value;
			}
		}

		public CustomParamList AttatchedList { get; protected set; }

		public void Initialise(CustomParamList cusParList)
		{
			tabName.text = cusParList.CategoryName;
			AttatchedList = cusParList;
			gameObject.SetActive(true);
		}

		public void OnSelect()
		{
		}
	}
}
