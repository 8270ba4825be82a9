/*
 * Owns a minion's attack behaviours and runs the selected one. RunAttack picks a behaviour by id,
 * Run starts it through _OnAttack whenever the minion is in the no-attack phase, and Hit and Stop
 * are passed on to it. When an attack animator behaviour exists, a behaviour may begin only once
 * the animator enters the matching state; otherwise CanStart is set at once. It can also keep a
 * smoothed estimate of the target's velocity.
 */
using System;
using UnityEngine;

namespace TalviNix {
	public class MinionAttackController : MinionAttack {
		public MinionAttackBehaviour[] behaviours;

		public float targetVelocitySmooth = 0.1f;

		public bool computeTargetVelocity;

		protected Transform _currentTarget;
		protected Vector3 _currentTargetVelocity;
		protected Vector3 _lastTargetPos;
		protected float _posSampleTime;
		protected MinionAttackBehaviour _currentAttack;
		private MinionAttackAnimatorBehaviour _attackAnimatorBehaviour;

		public Transform Target {
			get {
				return this._currentTarget;
			}
			set {
				// Only a changed target resets the velocity estimate and takes a fresh position
				// sample.
				if(!(value != this._currentTarget)) {
					return;
				}
				this._currentTarget = value;
				if((this._currentTarget != null) && this.computeTargetVelocity) {
					this._currentTargetVelocity = Vector3.zero;
					this._SampleTargetPosition();
				}
			}
		}

		public Vector3 TargetVelocity {
			get {
				return this._currentTargetVelocity;
			}
		}

		public MinionAttackBehaviour CurrentAttack {
			get {
				return this._currentAttack;
			}
		}

		public override void Initialize() {
			base.Initialize();
			for(int index = 0; index < this.behaviours.Length; ++index) {
				this.behaviours[index].Initialize(this);
			}
			this._attackAnimatorBehaviour = (this._minion.Geometry as MinionGeometry).minionAnimator.GetBehaviour<MinionAttackAnimatorBehaviour>();
			if(!this._attackAnimatorBehaviour) {
				return;
			}
			this._attackAnimatorBehaviour.Initialize();
			this._attackAnimatorBehaviour.OnAttackStateEnter += this._OnAnimatorAttackEnter;
			this._attackAnimatorBehaviour.OnAttackStateExit += this._OnAnimatorAttackExit;
		}

		public override void Clear() {
			base.Clear();
			for(int index = 0; index < this.behaviours.Length; ++index) {
				this.behaviours[index].Clear();
			}
		}

		public override void Stop() {
			base.Stop();
			if(this._currentAttack != null) {
				this._currentAttack.Stop();
				this._currentAttack = null;
				this._minion.SelectedAttack = -1;
			}
		}

		public override void Run() {
			base.Run();
			if((this._currentTarget != null) && this.computeTargetVelocity) {
				float sampleInterval = UnityEngine.Time.time - this._posSampleTime;
				// Skipped when no time has passed since the last sample, which would divide by
				// zero. The estimate moves a fraction targetVelocitySmooth toward the raw velocity
				// on each call: with 0.1 and a steady raw speed of 5 it reads 0.5, then 0.95, then
				// about 1.36.
				if(sampleInterval != 0.0) {
					Vector3 rawVelocity = (this._currentTarget.position - this._lastTargetPos) / sampleInterval;
					this._currentTargetVelocity = this._currentTargetVelocity + ((rawVelocity - this._currentTargetVelocity) * this.targetVelocitySmooth);
				}
				this._SampleTargetPosition();
			}
			// Starts the attack only when one is selected and the minion has no attack in
			// progress.
			if(!(this._currentAttack != null) || this._minion.AttackPhase != MinionAttack.c_NoAttack) {
				return;
			}
			this._OnAttack(this._currentTarget);
		}

		public override void Hit() {
			base.Hit();
			if(!(this._currentAttack != null)) {
				return;
			}
			this._currentAttack.Hit();
		}

		public void RunAttack(int attackId) {
			// Reselecting the running attack does nothing; otherwise the old one is stopped first.
			// If no behaviour has the id, _currentAttack ends up null while SelectedAttack still
			// holds the id.
			if(this._currentAttack != null && attackId == this._currentAttack.id) {
				return;
			}
			this.Stop();
			this._minion.SelectedAttack = attackId;
			this._currentAttack = Array.Find(this.behaviours, b => b.id == attackId);
		}

		protected override void _OnAttack(Transform target) {
			base._OnAttack(target);
			if(!this._currentAttack) {
				return;
			}
			if(this._attackAnimatorBehaviour == null) {
				this._currentAttack.CanStart = true;
			}
			this._currentAttack.Play();
		}

		protected void _SampleTargetPosition() {
			this._lastTargetPos = this._currentTarget.position;
			this._posSampleTime = UnityEngine.Time.time;
		}

		protected override void _OnDeath() {
			base._OnDeath();
			if(!this._currentAttack) {
				return;
			}
			this._currentAttack.Stop();
		}

		private void _OnAnimatorAttackEnter(int id) {
			if(this._currentAttack != null && this._currentAttack.id == id) {
				this._currentAttack.CanStart = true;
			}
		}

		private void _OnAnimatorAttackExit(int id) {
		}
	}
}
