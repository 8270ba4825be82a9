/*
 * Makes a fly minion that, on the master, buzzes around random members of a target group and adds
 * hit points to the boss player at set intervals. Other instances only show its animations and
 * effects. _BuzzingRoutine chooses flight points and switches between buzzing and resting, and
 * FixedUpdate steers the rigidbody toward _targetFlightPosition. Animation state travels as
 * control events that _OnControlEvent turns into geometry calls. _OnDamageReceivedCallback handles
 * hits, and on death it stops both coroutines, fires onDeath and schedules destruction.
 */
using UnityEngine;
using TalviNix.Assets;
using System;
using System.Collections;
using UnityEngine.AI;

namespace TalviNix {
	public class BuzzingFlyMinionActor : TargetableActor, IFeeingActor {
		public DataAssetReference parameters;

		[Header("Parameters")]
		public float spawnImmunity = 1f;
		[Header("References")]
		public AttackTarget attackTarget;
		public DamageReceiver damageReceiver;
		public Rigidbody rb;
		public GameFxAssetReference heal;
		public GameFxAssetReference pickup;

		public Action<BuzzingFlyMinionActor> onDeath;
		private const ushort e_hitPoints = 3;
		private const ushort e_movementState = 12;
		private const ushort e_heal = 13;
		private BuzzingFlyMinionParameters _cfg;
		private BuzzingFlyMinionGeometry _flyGeo;
		/// <summary>
		/// Every damage hit sets this flag, and it is cleared only when a buzzing period ends, so a
		/// damaged fly skips any pending rest and keeps buzzing.
		/// </summary>
		private bool _startled = true;

		//--- Movement properties --------
		public float MovementSpeedMultiplier { get; set; }
		public int MovementRootFlags { get; set; }
		private bool _mvState = false;
		/// <summary>
		/// Fires the movement control event only when the value changes, so _BuzzingRoutine can
		/// assign it every frame without resending the animation state.
		/// </summary>
		private bool MovementState {
			get => this._mvState;
			set {
				if(this._mvState == value) {
					return;
				}
				this._mvState = value;
				this._controlEventsChannel.TriggerEvent(e_movementState, this._mvState ? BoolEventData.c_True : BoolEventData.c_False);
			}
		}

		private Coroutine _buzzingRoutine;
		private Coroutine _healingRoutine;
		private Vector3 _targetFlightPosition;
		private Vector3 _flySpeed;
		private Transform _targetTransform;

		public override void OnStartMaster() {
			base.OnStartMaster();
			this._cfg = MatchMode.Parameters.GetMinion(this.parameters.name) as BuzzingFlyMinionParameters;
			HitPoints = this._cfg.hitpoints;
			this._buzzingRoutine = this.StartCoroutine(this._BuzzingRoutine());
			this._healingRoutine = this.StartCoroutine(this._HealingRoutine());
			this.damageReceiver.OnDamageReceivedCallback += this._OnDamageReceivedCallback;
			this.damageReceiver.OnModifierAddedCallback += this._AddModifierHandler;
			((ActorModifierStack)this.ModifierStack).OnDamageReceivedCallback += this._OnDamageReceivedCallback;
		}

		public override void OnStartSlave() {
			base.OnStartSlave();
			// Switches hit detection off on the non-master side, where _BuzzingRoutine is not
			// started to enable it again.
			this.damageReceiver.gameObject.SetActive(false);
			new GameFxManager.PlayFxData(this.ownerId, new Vector3[1], new Vector2[2]);
			this._flyGeo = this.Geometry as BuzzingFlyMinionGeometry;
			if(this._cfg == null) {
				this._cfg = MatchMode.Parameters.GetMinion(this.parameters.name) as BuzzingFlyMinionParameters;
			}
			this.MovementSpeedMultiplier = 1.0f;
			this.MovementRootFlags = 0;
		}

		protected override void _OnControlEvent(int eventId, IEventData data) {
			base._OnControlEvent(eventId, data);
			switch(eventId) {
				case e_hitPoints:
					if(this._flyGeo) {
						// The lifebar gets current hit points divided by the configured maximum,
						// and at zero or below the death animation starts as well.
						this._flyGeo.UpdateLifebar(this._hitPoints / this._cfg.hitpoints);
						if(this._hitPoints <= 0.0f) {
							this._flyGeo.PlayDeathAnim();
						}
					}
					break;
				case e_movementState:
					this._flyGeo.PlayMovementAnim(((BoolEventData)data).value);
					break;
				case e_heal:
					this._flyGeo.PlayHealAnim();
					break;
			}
		}

		private void FixedUpdate() {
			if(!this.isMaster) {
				return;
			}
			if(this._hitPoints <= 0.0f) {
				return;
			}
			// Far from the flight point (squared distance above mvSqThreshold), the velocity turns
			// toward it at cfg.speed on the horizontal plane, changing by at most acceleration ×
			// fixedDeltaTime per step. Near it, the fly brakes toward zero, and with the default
			// breakingAcceleration of 100 and a 0.02 s step its speed drops by up to 2 per step.
			if(VectorMath.V3DeltaSqrMagnitude(this.rb.position, this._targetFlightPosition) > this._cfg.mvSqThreshold) {
				this._flySpeed = Vector3.MoveTowards(this._flySpeed, (this._targetFlightPosition - this.transform.position).WithY(0.0f).normalized * this._cfg.speed, this._cfg.acceleration * Time.fixedDeltaTime);
			} else {
				this._flySpeed = Vector3.MoveTowards(this._flySpeed, Vector3.zero, this._cfg.breakingAcceleration * Time.fixedDeltaTime);
			}
			this.rb.MovePosition(this.transform.position + this._flySpeed * Time.fixedDeltaTime * this._GetMvSpeed(1.0f));
			Vector3 v = this._flySpeed.WithY(0.0f);
			// LookRotation needs a non-zero direction, so a stopped fly keeps its last facing.
			if(v != Vector3.zero) {
				rb.MoveRotation(Quaternion.LookRotation(v, Vector3.up));
			}
		}

		/// <summary>
		/// After spawnImmunity, adds healAmount to the boss player every healingInterval seconds
		/// while this fly lives (100 per second with the defaults). It also fires the heal event so
		/// the heal animation plays.
		/// </summary>
		private IEnumerator _HealingRoutine() {
			yield return new WaitForSeconds(this.spawnImmunity);
			while(this._hitPoints > 0.0f) {
				yield return new WaitForSeconds(this._cfg.healingInterval);
				PlayerEntity.bossPlayer.AvatarState.HitPoints += this._cfg.healAmount;
				this._controlEventsChannel.TriggerEvent(e_heal);
			}
		}

		/// <summary>
		/// Each pass yields one frame and does one of three things: rests while restingTime &gt; 0
		/// and not startled, buzzes while buzzingRemainingTime &gt; 0, or rolls new random rest and
		/// buzz lengths. The first buzz lasts maxBuzzingDuration because restingTime starts at
		/// zero. With the defaults it buzzes 12 s, rests 1.5–2 s, then buzzes 4–12 s.
		/// </summary>
		private IEnumerator _BuzzingRoutine() {
			yield return new WaitForSeconds(this.spawnImmunity);
			this.damageReceiver.gameObject.SetActive(true);
			float refreshTargetCd = 0.0f;
			float refreshTargetPositionCd = 0.0f;
			float buzzingRemainingTime = this._cfg.maxBuzzingDuration;
			float restingTime = 0.0f;
			var attackTargetsCollection = GameManagers.Targeting.GetTargetCollection(this._cfg.buzzingTargetAffiliation);

			while(this._hitPoints > 0.0f) {
				if((restingTime > 0.0f) && (!this._startled)) {

					//-- animacion de reposo --
					this.MovementState = false;
					if(restingTime > 0.0f) {
						restingTime -= Time.deltaTime;
					}
					yield return null;

				} else if(buzzingRemainingTime > 0.0f) {
					//-- animacion de moverse --
					this.MovementState = true;
					// Get a random target
					if((refreshTargetCd <= 0.0f) || (this._targetTransform == null)) {
						// Every 2–3 s by default, or at once when no target is held, a random
						// target is drawn from the affiliation's collection. A null draw keeps the
						// previous target.
						refreshTargetCd = UnityEngine.Mathf.Lerp(this._cfg.changeBuzzingTargetCooldownMin, this._cfg.changeBuzzingTargetCooldownMax, UnityEngine.Random.value);
						var attackTarget = attackTargetsCollection.GetRandom();
						if(attackTarget != null) {
							this._targetTransform = attackTarget.transform;
						}
					}

					// GetANewTargetPosition
					if((refreshTargetPositionCd <= 0.0f) && (this._targetTransform != null)) {
						refreshTargetPositionCd = UnityEngine.Mathf.Lerp(this._cfg.changeBuzzingTargetPositionCooldonwMin, this._cfg.changeBuzzingTargetPositionCooldonwMax, UnityEngine.Random.value);
						// The offset is a random point inside a circle whose radius is itself
						// random between minBuzzingRange and maxBuzzingRange, so its length can be
						// anywhere from zero up to that radius.
						var randomCircle = UnityEngine.Random.insideUnitCircle * UnityEngine.Mathf.Lerp(this._cfg.minBuzzingRange, this._cfg.maxBuzzingRange, UnityEngine.Random.value);
						var buzzingVector = Vector3.one;
						randomCircle.ToXZ(ref buzzingVector);
						this._targetFlightPosition = this._targetTransform.transform.position + buzzingVector;
					}

					yield return null;

					refreshTargetCd -= Time.deltaTime;
					refreshTargetPositionCd -= Time.deltaTime;
					buzzingRemainingTime -= Time.deltaTime;
				} else {
					restingTime = UnityEngine.Mathf.Lerp(this._cfg.minMustRestDuration, this._cfg.maxMustRestDuration, UnityEngine.Random.value);
					buzzingRemainingTime = UnityEngine.Mathf.Lerp(this._cfg.minBuzzingDuration, this._cfg.maxBuzzingDuration, UnityEngine.Random.value);
					yield return null;
					// Clearing the flag one frame after the roll lets the next pass enter the rest
					// branch.
					this._startled = false;
					// Snaps the last flight point to the nearest NavMesh position within
					// maxBuzzingRange, searching all areas (mask -1). If nothing is found, the
					// point is kept.
					if(NavMesh.SamplePosition(this._targetFlightPosition, out NavMeshHit navMeshHit, this._cfg.maxBuzzingRange, -1)) {
						this._targetFlightPosition = navMeshHit.position;
					}
				}
			}
		}

		private float _OnDamageReceivedCallback(EntityId attackerId, float damage, DamageType type,
		HeroRageLevel heroRageLevel) {
			if(this._hitPoints <= 0.0f) {
				return 0.0f;
			}

			this._startled = true;
			this.HitPoints -= damage;
			if(this._hitPoints <= 0.0f) {
				if(this._buzzingRoutine != null) {
					this.StopCoroutine(this._buzzingRoutine);
				}
				if(this._healingRoutine != null) {
					this.StopCoroutine(this._healingRoutine);
				}
				this.damageReceiver.gameObject.SetActive(false);
				this.onDeath?.Invoke(this);
				this.DestroyActor(3.0f);
			}
			this.GeometryDamageReceived(EntityId.Invalid);
			return damage;
		}

		/// <summary>
		/// Called from the geometry's FlyFart animation event. Plays the pickup effect at the fly's
		/// body, then a heal effect aimed at the boss player that carries healAmount, truncated to
		/// int, as Heal damage. The hit points themselves are added in _HealingRoutine.
		/// </summary>
		public void OnAnimFlyFart() {
			int fxId;
			GameManagers.Fx.Play(FxTarget.Local, (int)this.pickup, new GameFxManager.PlayFxData(this.ownerId, new Vector3[] { this._flyGeo.rootGeo.transform.position }), out fxId);
			var playFxData = new GameFxManager.PlayFxData(this.ownerId, new Vector3[1], null, new GameFxManager.DamageFxData(), -1);
			playFxData.data[0] = this._flyGeo.rootGeo.transform.position;
			playFxData.targetId = (int)PlayerEntity.bossPlayer.Id.Value;
			playFxData.dmgData.dmgType = (int)DamageType.Heal;
			playFxData.dmgData.damage = (int)this._cfg.healAmount;
			GameManagers.Fx.Play(FxTarget.Local, (int)this.heal, playFxData, out fxId);
		}

		protected override void OnDestroyActor() {
			base.OnDestroyActor();
			this.damageReceiver.OnDamageReceivedCallback -= this._OnDamageReceivedCallback;
			this.damageReceiver.OnModifierAddedCallback -= this._AddModifierHandler;
		}

		protected override void OnDestroy() {
			base.OnDestroy();
		}

		private float _GetMvSpeed(float speed) {
			if(this.MovementRootFlags > 0) {
				return 0.0f;
			}
			return speed * this.MovementSpeedMultiplier;
		}
	}
}
