/*
 * Makes a monster minion turn toward an optional target and then play one animation, as an action
 * that cannot be interrupted. Begin starts a coroutine that first rotates the minion by hand, then
 * triggers the animation and waits the set duration before flagging completion. End flags
 * completion at once and stops the coroutine.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
	public class AIMonsterAnimationAction : AIAction
	{
		public int animationId;
		public float duration = 2f;
		public float facingThreshold = 10f;
		public AIObjectProperty target;

		private Minion _minion;
		private bool _finished = false;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);
			AIMonsterAgent monster = agent as AIMonsterAgent;
			if(monster)
				_minion = monster.minion;
		}

		public override bool IsInterruptible()
		{
			return false;
		}

		public override bool HasFinished()
		{
			return _finished;
		}

		public override void Begin()
		{
			base.Begin();
			_finished = false;
			StartCoroutine(_Play());
		}

		public override void End()
		{
			base.End();
			_finished = true;
			StopAllCoroutines();
		}

		private IEnumerator _Play()
		{
			// Look at target
			if(target != null && target.Value != null)
			{
				Vector3 targetPos = target.Value.transform.position;
				Vector3 lookRot = (targetPos - _minion.transform.position).WithY(0);

				_minion.NavAgent.updateRotation = false;
				// Turns at most angularSpeed degrees per second until within facingThreshold. For
				// example, a speed of 120 at 60 frames a second turns 2 degrees a frame, so a
				// 90-degree turn with a threshold of 10 takes about 40 frames.
				while(Vector3.Angle(lookRot, _minion.transform.forward) > facingThreshold)
				{
					Quaternion targetRot = Quaternion.LookRotation(lookRot);
					_minion.transform.rotation = Quaternion.RotateTowards(_minion.transform.rotation, targetRot, _minion.NavAgent.angularSpeed * Time.deltaTime);

					yield return null;
				}
				_minion.NavAgent.updateRotation = true;
			}

			var geom = _minion.Geometry as MinionGeometry;
			geom.PlayAnimation(animationId);
			yield return new WaitForSeconds(duration);
			_finished = true;
		}
	}
}
