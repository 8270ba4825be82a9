/*
 * Presses a hero's ability input once per activation. Each Execute, while no avatar events are
 * disabled, sets AbilityActivation. If the controller then reports lastEventSuccess the action
 * stops retrying; otherwise the input is released and tried again on the next Execute. End
 * releases the input.
 */
namespace TalviNix
{
	public class AIVikingAbilityAction : AIAction
	{
		private HeroController _controller;

		private bool _waitForAttack;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);
			if(agent.Owner)
				_controller = agent.Owner.GetComponent<HeroController>();
		}

		public override void Begin()
		{
			base.Begin();
			_waitForAttack = true;
		}

		public override void Execute()
		{
			base.Execute();

			if(_controller == null)
				return;

			if(_waitForAttack && _controller.AvatarEventsDisablingFlags == 0)
			{
				_controller.AbilityActivation = true;

				if(_controller.lastEventSuccess)
				{
					_waitForAttack = false;
				}
				else
				{
					_controller.AbilityActivation = false;
				}
			}
		}

		public override void End()
		{
			base.End();
			if(_controller == null)
				return;

			_controller.AbilityActivation = false;
		}
	}
}
