/*
 * Adds shroom animator triggers to an exploding minion: Explode fires when the attack reaches
 * phase 2, and the others fire on request.
 */
using UnityEngine;

namespace TalviNix
{
	public class ShroomSpitterMinionGeometry : ExplodingMinionGeometry
	{
		public SimpleRotate simpleRotate;

		public override void Attack(int phase)
		{
			base.Attack(phase);
			if((_targetObject as BaseMinion).AttackPhase == 2)
				minionAnimator.SetTrigger("Explode");
		}

		public void HurryUp()
		{
			minionAnimator.SetTrigger("HurryUp");
		}

		public void Stagger()
		{
			minionAnimator.SetTrigger("Stagger");
		}

		public void Fall()
		{
			minionAnimator.SetTrigger("Fall");
		}
	}
}
