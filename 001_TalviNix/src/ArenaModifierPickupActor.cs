/*
 * Pickup actor that the master flies from its spawn point to a random nearby spot on the navmesh
 * and then arms. Each modifier its trigger applies uses up one activation and is relayed to peers,
 * which play the pickup animation. When no activations remain the pickup dies, disarms and is
 * destroyed a second later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix {
	public class ArenaModifierPickupActor : Actor {
		[Header("References")]
		public ModifierTrigger triggerObject;

		public AnimationCurve movementCurve;

		[Header("Parameters")]
		public float activationTime = 2f;

		public int maxModifierActivations = 1;

		public float minMapEdgeDistance = 15f;

		public float minFlyDistance = 1f;

		public float maxFlyDistance = 20f;

		private int _modifActivationsRemaining;

		private ArenaModifierPickupGeometry _geo;

		/// <summary>
		/// Kept apart from the base event ids 1 to 3.
		/// </summary>
		private const int e_triggerModifier = 10;

		public override void OnStartMaster() {
			base.OnStartMaster();

			triggerObject.OnModifierAdded += _OnModifierAdded;

			// The damage trigger is owned by EntityId.Zero rather than by a player.
			triggerObject.damageTrigger.Owner = EntityId.Zero;

			_modifActivationsRemaining = maxModifierActivations;
		}

		public override void OnStartSlave() {
			base.OnStartSlave();

			// The trigger stays off on every peer until the spawn movement has finished.
			triggerObject.gameObject.SetActive(false);

			// Reading Geometry creates the geometry if needed; the cast gives null when the type
			// differs.
			_geo = Geometry as ArenaModifierPickupGeometry;

			if (isMaster) {
				StartCoroutine(_SpawnRoutine());
			}
		}

		protected override void _OnControlEvent(int eventId, IEventData data) {
			// The base class handles hit-point, state and damage events first.
			base._OnControlEvent(eventId, data);

			switch (eventId) {
				case e_triggerModifier:
					var intData = data as IntEventData;

					if (intData == null) return;

					// The int payload is the receiving owner's id sent by _OnModifierAdded.
					_geo.Trigger(new EntityId((uint)intData.value));
					break;
			}
		}

		IEnumerator _SpawnRoutine() {
			//0. Break to make sure the spawner is in rest mode before start
			yield return null;

			//1. Pick a random place to spawn the fruit                        
			// Then find inside the navmesh a free spot nearby and move it

			var dist = Mathf.Lerp(minFlyDistance, maxFlyDistance, Random.value);

			// The random offset uses components in -0.5 to 0.5, so its length is at most about
			// 0.707 times dist; ClampMagnitude to 1 never shortens it.
			var initialSpawnPos = transform.position;

			//get random position
			var targetPos = initialSpawnPos + Vector3.ClampMagnitude(new Vector3(0.5f - Random.value, 0, 0.5f - Random.value), 1) * dist;

			//Check for collitions and move the target inside the limit
			NavMeshHit hit;

			var direction = (targetPos - transform.position).normalized;

			// If the straight path would cross the navmesh edge, the target is pulled back from
			// the hit point by minMapEdgeDistance along the flight direction.
			if (NavMesh.Raycast(transform.position, transform.position + dist * direction, out hit, NavMesh.AllAreas)) {
				targetPos = hit.position - direction * minMapEdgeDistance;
			}

			//2. Move it to the selected position

			float t = 0;
			// Moves once per fixed update over activationTime seconds; with 2 seconds and t at 1,
			// the curve is sampled at 0.5. The final assignment snaps exactly to the target.
			while(t < activationTime) { 
				t += Time.deltaTime;
			
				transform.position = Vector3.Lerp(initialSpawnPos, targetPos, movementCurve.Evaluate(t/ activationTime));
			
				yield return new WaitForFixedUpdate();
			}

			transform.position = targetPos;

			// The setter broadcasts Active to peers.
			State = States.Active;

			//3. Enable the trigger

			triggerObject.gameObject.SetActive(true);
		}

		void _OnModifierAdded(DamageReceiver damageReceiver, int id) {
			_modifActivationsRemaining--;

			// Relays the id of the entity that received the modifier, so each peer's geometry can
			// play its pickup animation.
			_controlEventsChannel.TriggerEvent(e_triggerModifier, new IntEventData((int)damageReceiver.OwnerId.Value));

			// Unsubscribing here stops any later trigger callback after the last activation.
			if (_modifActivationsRemaining <= 0) {
				State = States.Dead;

				triggerObject.gameObject.SetActive(false);

				triggerObject.OnModifierAdded -= _OnModifierAdded;

				DestroyActor(1f);
			}
		}
	}
}
