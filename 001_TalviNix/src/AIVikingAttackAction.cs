/*
 * Holds a hero's primary attack while aiming at a target position. Each Execute points the
 * controller's direction at the target, flattened to the ground plane, and the attack is released
 * in End or when there is no target property.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIVikingAttackAction : AIAction
	{
		public AIVector3Property targetPosition;

		private HeroController _controller;
		private Vector3 _direction = Vector3.zero;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);
			if(agent.Owner)
				_controller = agent.Owner.GetComponent<HeroController>();
		}

		public override void Execute()
		{
			base.Execute();

			if(_controller == null)
				return;

			if(targetPosition)
			{
				_direction = -_controller.transform.position + targetPosition.Value;
				_controller.Direction = _direction.WithY(0);
				_controller.PrimaryAttack = true;
			}
			else
			{
				_controller.PrimaryAttack = false;
			}
		}

		public override void End()
		{
			base.End();
			if(_controller == null)
				return;

			_controller.PrimaryAttack = false;
		}
	}
}
