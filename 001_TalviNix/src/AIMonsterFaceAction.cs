/*
 * Keeps a monster minion turning toward a target object on each Execute, with the navigation
 * agent's own rotation switched off from Begin until End.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIMonsterFaceAction : AIAction
	{
		public AIObjectProperty target;

		private Minion _minion;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);
			AIMonsterAgent monster = agent as AIMonsterAgent;
			if(monster)
				_minion = monster.minion;
		}

		public override void Begin()
		{
			base.Begin();
			_minion.NavAgent.updateRotation = false;
		}

		public override void Execute()
		{
			base.Execute();
			Vector3 lookRot = (target.Value.transform.position - _minion.transform.position).WithY(0);
			// A target straight above or below gives a zero flat vector, which LookRotation cannot
			// use, so the turn is skipped.
			if(lookRot != Vector3.zero)
			{
				Quaternion targetRot = Quaternion.LookRotation(lookRot);
				_minion.transform.rotation = Quaternion.RotateTowards(_minion.transform.rotation, targetRot, _minion.NavAgent.angularSpeed * Time.deltaTime);
			}
		}

		public override void End()
		{
			base.End();
			_minion.NavAgent.updateRotation = true;
		}
	}
}
