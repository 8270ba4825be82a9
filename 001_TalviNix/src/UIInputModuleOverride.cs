/*
 * Inspector data only: a flag per navigation axis, with an action rate and repeat delay for each.
 * It has no behaviour of its own.
 */
using TalviNix;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
	public class UIInputModuleOverride : MonoBehaviour
	{
		public bool overrideHorizontal = false;
		public float inputActionsPerSecondHorizontal;
		public float repeatDelayHorizontal;

		public bool overrideVertical = false;
		public float inputActionsPerSecondVertical;
		public float repeatDelayVertical;
	}
}
