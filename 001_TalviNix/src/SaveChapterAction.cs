/*
 * Action that sets the current campaign chapter to the configured index when run.
 */
using UnityEngine;
using TalviNix.Gameplay;

namespace TalviNix
{
	public class SaveChapterAction : Action
	{
		public int chapterIndex;

		public override void Run()
		{
			GameManagers.Progression.Campaign.CurrentChapter = chapterIndex;
		}
	}
}
