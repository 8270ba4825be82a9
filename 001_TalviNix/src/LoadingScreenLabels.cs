/*
 * Title and description texts that LoadingScreenMenu sets from the selected map's localized tags.
 */
using UnityEngine;

namespace TalviNix
{
	public class LoadingScreenLabels: MonoBehaviour
	{
		public LocalizedText title;
		public LocalizedText description;
	}
}
