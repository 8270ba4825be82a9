/*
 * Runs one attack by id on a monster minion's attack controller, first setting the controller's
 * Target to the target object's transform when there is one. The action counts as finished once
 * the controller has no current attack, cannot be interrupted, and stops the controller in End.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIMonsterAttackAction : AIAction
	{
		public AIObjectProperty target;
		public int attackId;

		private Minion _minion;
		private MinionAttackController _attackController;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);

			AIMonsterAgent monster = agent as AIMonsterAgent;
			if(monster)
			{
				_minion = monster.minion;
				_attackController = _minion.MinionAttack as MinionAttackController;
			}
		}

		public override bool IsInterruptible()
		{
			return false;
		}

		public override bool HasFinished()
		{
			return _attackController.CurrentAttack == null;
		}

		public override void Begin()
		{
			base.Begin();
			if(target && target.Value)
				_attackController.Target = target.Value.transform;
			_attackController.RunAttack(attackId);
		}

		public override void End()
		{
			base.End();
			_attackController.Stop();
		}
	}
}
