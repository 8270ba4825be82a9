/*
 * Visual side of the modifier pickup: it builds its model under itself and plays a pickup
 * animation when triggered.
 */
using UnityEngine;

namespace TalviNix {
	public class ArenaModifierPickupGeometry : ActorGeometry {
		[Header("References")]
		public Animator animator;

		public GameObject geoPrefab;

		protected override void Awake() {
			base.Awake();

			// The field is replaced by the new instance, so afterwards it refers to the child
			// object and no longer to the prefab.
			geoPrefab = Instantiate(geoPrefab, transform);

			animator = GetComponentInChildren<Animator>();
		}

		public virtual void Trigger(EntityId affectedEntity) {
			// The affected entity is not used; every trigger plays the same animation.
			animator.SetTrigger("PickUp");
		}

		protected override void OnDestroy() {
			base.OnDestroy();
		}
	}
}
