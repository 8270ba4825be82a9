/*
 * Plays an evade motion on a monster minion, and each Begin switches its direction between the
 * EvadeDirection values 0 and 1.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIMonsterEvadeAction : AIAction
	{
		public int motionId;
		private Minion _minion;
		private MinionEvadeBehaviour _evade;
		private int _dir;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);

			AIMonsterAgent monster = agent as AIMonsterAgent;
			if(monster)
			{
				_minion = monster.minion;
				_evade = _minion.MotionController.GetMotion<MinionEvadeBehaviour>(motionId);
			}
		}

		public override void Begin()
		{
			base.Begin();
			_evade.Direction = (MinionEvadeBehaviour.EvadeDirection)_dir;
			_minion.MotionController.Play(motionId);
			// Flips 0 to 1 and 1 to 0, so the first evade uses direction 0 and each later one uses
			// the other side.
			_dir = (_dir + 1) % 2;
		}

		public override bool IsInterruptible()
		{
			return false;
		}

		public override bool HasFinished()
		{
			return !_minion.MotionController.IsPlaying;
		}

		public override void End()
		{
			base.End();
			_minion.MotionController.Stop();
		}
	}
}
