/*
 * Performs a charged secondary attack on a hero. It presses SecondaryAttack until the controller
 * reports success, then keeps aiming at the target position while timing from that moment. The
 * input is released after chargeTime and the action reports finished after actionTime; End also
 * releases it and marks it finished. The action cannot be interrupted.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIVikingHeavyAttackAction : AIAction
	{
		public string			targetProperty;
		public float			chargeTime	= 1f;
		public float			actionTime	= 1f;

		private HeroController	_controller;
		private AIVector3Property	_targetPosition;
		private Vector3			_direction	= Vector3.zero;
		private float			_startTime;
		private float			_currentTime;
		private bool			_waitForAttack;
		private bool			_hasFinished;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);
			if(agent.Owner)
				_controller = agent.Owner.GetComponent<HeroController>();

			// Get target property
			IAIProperty prop = agent.GetProperty(targetProperty);
			// The target vector property is looked up by name from the agent once; if it is
			// missing or is not a vector property, the attack is not aimed.
			if(prop != null)
				_targetPosition = prop as AIVector3Property;
			_waitForAttack = false;
		}

		public override void Begin()
		{
			base.Begin();
			if(_controller != null)
			{
				_waitForAttack = true;
				_startTime = 0;
				_currentTime = 0;
				_hasFinished = false;
			}
		}

		public override void End()
		{
			base.End();
			_hasFinished = true;
			if(_controller != null)
				_controller.SecondaryAttack = false;
		}

		public override bool IsInterruptible()
		{
			return false;
		}

		public override bool HasFinished()
		{
			return _hasFinished;
		}

		public override void Execute()
		{
			base.Execute();

			if(_controller == null || _hasFinished)
				return;

			if(_waitForAttack && _controller.AvatarEventsDisablingFlags == 0)
			{
				_controller.SecondaryAttack = true;

				if(_controller.lastEventSuccess)
				{
					_waitForAttack = false;
					_startTime = Time.time;
				}
				else
				{
					_controller.SecondaryAttack = false;
				}
			}

			if(!_waitForAttack)
				_currentTime = Time.time;

			if(_targetPosition)
			{
				_direction = _targetPosition.Value - _controller.transform.position;
				_controller.Direction = _direction;
			}

			// Times are measured from the successful press, so a chargeTime of 1 and an actionTime
			// of 1.5 release the button at 1 second and finish at 1.5.
			if(!_waitForAttack)
			{
				if(_currentTime - _startTime >= chargeTime)
					_controller.SecondaryAttack = false;

				if(_currentTime - _startTime >= actionTime)
				{
					_hasFinished = true;
					return;
				}
			}
		}
	}
}
