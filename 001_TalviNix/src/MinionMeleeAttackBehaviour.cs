/*
 * Does a melee attack. Once CanStart allows, Play turns the minion toward the controller's target
 * for the parameters' duration. Each Hit opens a short window in which the damage trigger and its
 * collider are enabled, optionally dropping a flak area. Per-hit data is read through a counter
 * that Play resets and Hit advances, and Stop undoes the navigation changes and closes any open
 * window.
 */
using UnityEngine;
using System.Collections;

namespace TalviNix {
	public class MinionMeleeAttackBehaviour : MinionAttackBehaviour {
		[Header("Attack Params")]
		public float attackDmgTriggerDuration = 0.3f;
		public DamageTrigger attackDmgTrigger;
		public Collider attackCollider;
		public string geometryAttackSlot = "AttackSlot";

		[Header("Flak params")]
		public ObjectPool flakPool;
		public GameFxAssetReference flak;

		protected BaseMinion _minion;

		protected Coroutine _attackHitRoutine;
		protected Coroutine _attackAnimRoutine;

		private MinionMeleeAttackParameters _params;
		private int _hitIndex;

		protected override void Start() {
			base.Start();
			// Both stay off until a hit window enables them.
			this.attackDmgTrigger.enabled = false;
			this.attackCollider.enabled = false;
		}

		public override void Clear() {
			base.Clear();
			if(this.attackDmgTrigger) {
				UnityEngine.Object.Destroy(this.attackDmgTrigger);
			}
			if(this.attackCollider) {
				UnityEngine.Object.Destroy(this.attackCollider);
			}
		}

		public override void Initialize(MinionAttackController controller) {
			base.Initialize(controller);
			this._minion = this._attackController.Minion;
			this.attackDmgTrigger.Owner = this._attackController.Minion.Id;
			this.attackDmgTrigger.TeamId = this._attackController.Minion.AttackTarget.GetTeamId();
			this.attackDmgTrigger.damage = (int)this._damage;
			if(this._parameters) {
				this._params = this._parameters as MinionMeleeAttackParameters;
			}
			// Without a transforms collection or a slot name the collider stays where it is;
			// otherwise it is re-parented under the geometry's named slot.
			if(!(this._minion.Geometry.TransformsCollection) || string.IsNullOrEmpty(this.geometryAttackSlot)) {
				return;
			}

			Transform collidersParent = this._minion.Geometry.TransformsCollection.GetTransform(this.geometryAttackSlot);
			if(collidersParent != null) {
				this.attackCollider.transform.SetParent(collidersParent);
				this.attackCollider.transform.Defaults();
			}
		}

		public override void Play() {
			if(this._attackController.Target == null) {
				return;
			}
			base.Play();
			this._hitIndex = 0;
			this._attackAnimRoutine = this.StartCoroutine(this._AttackAnimationRoutine());
		}

		public override void Stop() {
			base.Stop();
			// Restores what _AttackAnimationRoutine changed on the nav agent.
			this._minion.NavAgent.updateRotation = true;
			this._minion.NavAgent.isStopped = false;
			if(this.attackDmgTrigger) {
				this.attackDmgTrigger.enabled = false;
				this.attackCollider.enabled = false;
			}
			if(this._attackHitRoutine != null) {
				this.StopCoroutine(this._attackHitRoutine);
			}
			if(this._attackAnimRoutine != null) {
				this.StopCoroutine(this._attackAnimRoutine);
			}
			if(this.motionId != -1) {
				this._minion.MotionController.Stop();
			}
		}

		public override void Hit() {
			// A new hit cancels any window still running before opening its own.
			if(this._attackHitRoutine != null) {
				this.StopCoroutine(this._attackHitRoutine);
			}
			if(this._params) {
				MinionMeleeAttackParameters.Hit hit = this._params.GetHit(this._hitIndex);
				if(hit != null) {
					// A hit's duration overwrites the serialized field, so later hits without data
					// reuse the last value.
					attackDmgTriggerDuration = hit.duration;
					if(hit.useFlak) {
						_HitFlak(hit);
					}
				}
			}
			this._attackHitRoutine = this.StartCoroutine(this._AttackHitRoutine());
			++this._hitIndex;
		}

		protected virtual IEnumerator _AttackHitRoutine() {
			// Clear may have destroyed the trigger, which then tests false, so both checks avoid
			// touching a destroyed component.
			if(!this.attackDmgTrigger) {
				yield break;
			}
			this.attackDmgTrigger.enabled = true;
			this.attackCollider.enabled = true;
			yield return new WaitForSeconds(this.attackDmgTriggerDuration);
			if(!this.attackDmgTrigger) {
				yield break;
			}
			this.attackDmgTrigger.enabled = false;
			this.attackCollider.enabled = false;
		}

		protected virtual IEnumerator _AttackAnimationRoutine() {
			this._minion.NavAgent.updateRotation = false;
			// The agent is halted only when no motion will play.
			if(this.motionId == -1) {
				this._minion.NavAgent.isStopped = true;
			}
			this._minion.MovementState = false;
			yield return new WaitWhile(() => !this.CanStart);
			if(this.motionId != -1) {
				this._minion.MotionController.Play(this.motionId);
			}
			float time = 0.0f;
			while(time < this._parameters.duration) {
				if(this._attackController.Target == null) {
					// Losing the target ends the attack early through the controller, which stops
					// the current attack.
					this._attackController.Stop();
					yield break;
				}
				// Turns at most turnSpeed degrees per second toward the target on the horizontal
				// plane, for example 3.6 degrees per frame at 180 and a 0.02 s frame.
				Vector3 forward = (this._attackController.Target.position - this._minion.transform.position).WithY(0.0f);
				if(forward != Vector3.zero) {
					Quaternion rotation = Quaternion.LookRotation(forward);
					this._minion.transform.rotation = Quaternion.RotateTowards(this._minion.transform.rotation, rotation, this._parameters.turnSpeed * Time.deltaTime);
				}
				time += Time.deltaTime;
				yield return null;
			}
			this._attackController.Stop();
		}

		private void _HitFlak(MinionMeleeAttackParameters.Hit hitData) {
			if(this.flakPool) {
				// Takes a flak area from the pool and places it at the attack collider. It is set
				// up with the hit's damage (truncated), radius and duration plus the flak effect
				// id.
				var flakData = this.flakPool.Get<WeaponFlakArea>();
				var t = flakData.transform;
				t.position = this.attackCollider.transform.position;
				flakData.Setup(this._attackController.Minion, this.attackCollider.transform.position,
					(int)hitData.flakDamage, DamageType.Minion, 0, hitData.flakRadius,
					hitData.flakTime, (int)this.flak, null);
			}
		}
	}
}
