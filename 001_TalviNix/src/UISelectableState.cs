/*
 * Turns a Selectable on this object on or off and recolors each listed graphic with its active or
 * inactive color to match; a missing Selectable or graphics array is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class UISelectableState : MonoBehaviour
	{
		[System.Serializable]
		public class SelectableGraphic
		{
			public Graphic graphic;
			public Color activeColor;
			public Color inactiveColor;
		}

		public SelectableGraphic[] graphics;

		private Selectable _selectable;

		private void Awake()
		{
			_selectable = GetComponent<Selectable>();
		}

		public void SetInteractable(bool state)
		{
			if (_selectable)
			{
				_selectable.interactable = state;
			}

			if (graphics != null)
			{
				for (int i = 0; i < graphics.Length; i++)
				{
					graphics[i].graphic.color = state ? graphics[i].activeColor : graphics[i].inactiveColor;
				}
			}
		}
	}
}
