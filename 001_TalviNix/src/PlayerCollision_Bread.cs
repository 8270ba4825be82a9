/*
 * Switches the bread player's collision set by command id. A slap turns on the damage receivers
 * and the slap collider. Being ganked turns the regular colliders off and the ganked collider on,
 * until StopBeingGanked restores them.
 */
using UnityEngine;

namespace TalviNix {
  public class PlayerCollision_Bread : PlayerCollision {
		public enum Command {
			BeginSlap,
			EndSlap,
      GetGanked,
      StopBeingGanked
		}
		public Collider slapCollider;
		public Collider gankedCollider;

	  /// <summary>
	  /// Both extra colliders start hidden, so only commands turn them on.
	  /// </summary>
	  void Start() {
			slapCollider.gameObject.SetActive(false);
			gankedCollider.gameObject.SetActive(false);
	  }

		public override void Execute (int commandId) {
			base.Execute(commandId);
			switch ((Command)commandId) {
				case Command.BeginSlap:
					DmgReceiversActive = true;
					slapCollider.gameObject.SetActive(true);
					slapCollider.enabled = true;
					break;
				case Command.EndSlap:
					// Ending a slap only hides the slap collider; DmgReceiversActive is left as it
					// is.
					slapCollider.gameObject.SetActive(false);
					break;
        case Command.GetGanked:
          CollidersActive = false;
          gankedCollider.gameObject.SetActive(true);
          gankedCollider.enabled = true;
          break;
        case Command.StopBeingGanked:
          CollidersActive = true;
          // The slap collider is hidden here too, so a slap interrupted by a gank is switched off
          // when the gank ends.
          slapCollider.gameObject.SetActive(false);
          gankedCollider.gameObject.SetActive(false);
          break;
      }
		}

  }
}
