/*
 * Editor-created asset that stores a list of announcer event entries, hidden from the Inspector so
 * only other tools edit it.
 */
using TalviNix.UI;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "AnnouncerImagesConfig", menuName = "TalviNix/Config/UI/Announcer Images")]
	public class AnnouncerImageConfiguration : ScriptableObject
	{
		[HideInInspector] public List<WidgetAnnouncer.AnnouncerEventData> data = new List<WidgetAnnouncer.AnnouncerEventData>();
	}
}
