/*
 * Minion geometry that adds the attack animation trigger and sound to the first attack phase only.
 */
using UnityEngine;
using UnityEngine.AI;
using TalviNix;

namespace TalviNix {
	public class BreadBruteGeometry : MinionGeometry {
		public override void Attack(int phase) {
			base.Attack(phase);

			if (phase == 1) {
				minionAnimator.SetTrigger("Attack");

				// Sound plays only when both the audio source and the sound set are assigned.
				if (attackSoundsSource && attackSounds) {
					attackSounds.Play(ref attackSoundsSource, attackSoundsOneShot);
				}
			}
		}
	}
}
