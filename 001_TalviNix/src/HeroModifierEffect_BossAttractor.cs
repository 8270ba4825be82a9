/*
 * Pulls a hero toward the boss while the modifier runs. Each run it writes a force into the hero
 * controller that fades from force to minForce over the duration, and on end it clears that force.
 * Nothing is applied without a hero controller or a boss avatar.
 */
using UnityEngine;

namespace TalviNix {
	public class HeroModifierEffect_BossAttractor : ModifierEffect {
		private HeroController _controller;
		private ModifierBossAttractorParameters _attractorParams;
		private HeroModifierStack _heroStack;

		protected override void Begin() {
			_heroStack = _modifierStack as HeroModifierStack;
			_attractorParams = (ModifierBossAttractorParameters) _parameters;
			if(_heroStack) {
				_controller = _heroStack.GetHeroController();
			}
			base.Begin();
		}

		public override void Refresh() {
			base.Refresh();
		}

		protected override void Run() {
			base.Run();
			if(_controller)
			{
				if(BossAvatar.instance == null) {
					return;
				}
				var dirToBoss = (BossAvatar.instance.transform.position - transform.position).normalized;
				// t rises from 0 to 1 over the duration and then holds at 1. Halfway through, with
				// force 10 and minForce 1, the pull is 5.5.
				var t = Mathf.Clamp01((Time.time - _startTime) / _attractorParams.duration);
				_controller.Force = Vector3.Lerp(dirToBoss * _attractorParams.force, dirToBoss * _attractorParams.minForce, t);
			}
		}

		public override void End() {
			if(_controller)
			{
				_controller.Force = Vector3.zero;
			}
			base.End();
		}
	}
}
