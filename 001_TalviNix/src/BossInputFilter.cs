/*
 * Applies only to boss-faction players: hands itself to the BossControllerInput on the boss
 * controller and to the BossCursorInput on its cursor, stopping quietly where a piece is missing.
 */
using UnityEngine;

namespace TalviNix
{
	public class BossInputFilter : InputFilter
	{
		public bool primaryGadget = true;
		public bool secondaryGadget = true;
		public bool hazardGadget = true;

		public override void Apply(IGameRoomPlayer player)
		{
			if (player.Faction != PlayerFaction.BOSS) return;

			var boss = BossController.instance;
			if (!boss) return;

			var ci = boss.GetComponent<BossControllerInput>();
			if (ci)
			{
				ci.Filter = this;
			}

			var c = boss.Cursor;
			if (!c) return;

			var cursorInput = c.GetComponent<BossCursorInput>();
			if (cursorInput)
			{
				cursorInput.Filter = this;
			}
		}
	}
}
