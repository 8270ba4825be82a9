/*
 * Drives a hero's melee weapon damage on two independent hands: a primary trigger and an optional
 * Alt trigger. Commands from EffectCommandHandler arm or disarm each DamageTrigger and load its
 * damage, crit, rage and damage type. FixedUpdate then either sweeps capsule overlap queries along
 * the blade tip's path ('experimental' mode) or drags the physics rigidbodies onto the weapon
 * geometry. Hits come back through OnAttackHit, which plays hit fx and forwards an effect event.
 * Rage commands start a pooled ranged projectile or add a shield modifier.
 */
using System.Collections;
using static TalviNix.Events;
using TalviNix.Types;
using UnityEngine;

namespace TalviNix
{
	public class HeroWeaponEffect_Melee : HeroWeaponEffect
	{
		/// <summary>
		/// Values are cast to ushort and compared with eventData.commandId, so the declaration
		/// order fixes each command id (StartAttack is 0, EndAttackAlt is 8); reordering changes
		/// what senders must send.
		/// </summary>
		public enum Event
		{
			StartAttack,
			EndAttack,
			UpdateAttack,
			RageAttackRanged,
			RageShield,
			BreakShield,
			SpecialAttackEnd,
			StartAttackAlt,
			EndAttackAlt
		}

		[Header("Attack")]
		public Rigidbody attackRigidbody;

		public DamageTrigger attackDamageTrigger;

		public DamageRate attackDamageRate;
		public Rigidbody attackRigidbodyAlt;
		public DamageTrigger attackDamageTriggerAlt;
		public DamageRate attackDamageRateAlt;


		[Header("Experimental")]
		public bool useExperimentalCollision = true;

		public float weaponLength = 10f;

		public float sliceDelta = 3f;

		public float sliceCapsuleRadius = 3f;

		public bool hammerStyle = true;

		/// <summary>
		/// Holds the overlap query results; its length of 5 caps how many colliders one capsule
		/// query can report.
		/// </summary>
		protected Collider[] _colOutArray = new Collider[5];

		/// <summary>
		/// True until the first sample of an attack has been taken, so the first sample only
		/// records a tip position and tests nothing.
		/// </summary>
		protected bool _firstSlice = true;

		/// <summary>
		/// Weapon pose from the previous FixedUpdate; together with the current pose it bounds the
		/// interpolation of slice samples.
		/// </summary>
		protected Vector3 _weaponOldPos = Vector3.zero;

		protected Quaternion _weaponOldRot = Quaternion.identity;

		protected Vector3 _weaponOldPosAlt = Vector3.zero;

		protected Quaternion _weaponOldRotAlt = Quaternion.identity;

		[Header("Special Attack")]
		public ObjectPool specialAttackBullets;

		public Assets.DataAssetReference shieldParams;

		public LayerMask damageMask;

		[Header("HitFx Types")]
		public AttackHitFxData[] hitFxType;

		/// <summary>
		/// Attack id taken from the StartAttack command; -1 means no attack is running, which
		/// resets slicing in FixedUpdate.
		/// </summary>
		protected int _attackType = -1;

		protected int _attackTypeAlt = -1;

		/// <summary>
		/// Set just before a collider is passed to a trigger, because OnAttackHit reads it in
		/// experimental mode to find the hit point.
		/// </summary>
		protected Collider _currentHitCollider;

		private ModifierShieldParameters _shieldParams;

		/// <summary>
		/// Blade tip this physics step; with _oldPos2, the tip one step earlier, it gives the swing
		/// direction used for hit fx.
		/// </summary>
		protected Vector3 _oldPos = Vector3.zero;

		protected Vector3 _oldPos2 = Vector3.zero;

		/// <summary>
		/// Blade tip at the last slice sample, which is not necessarily the last frame; slice
		/// distance is measured from here.
		/// </summary>
		protected Vector3 _lastDeltaPosition = Vector3.zero;
		protected Vector3 _oldPosAlt = Vector3.zero;

		protected Vector3 _oldPos2Alt = Vector3.zero;

		protected Vector3 _lastDeltaPositionAlt = Vector3.zero;


		/// <summary>
		/// Distance along the current step at which the next sample falls, carried over between
		/// steps so samples stay sliceDelta apart.
		/// </summary>
		protected float _sliceOvershoot;

		protected Vector3 _waponOldScale;

		protected Vector3 _originalWeaponScale;

		protected Vector3 _waponOldScaleAlt;

		protected Transform _weaponGeo;

		protected Transform _weaponGeoAlt;

		public const int c_ItemEffectEvent_ShieldBreakFx = 5;

		/// <summary>
		/// Adds the projectile's start position, travel vector and hit fx id to the trigger's
		/// collision data, so OnSpecialAttackHit can read them back.
		/// </summary>
		protected class CollisionData : DamageTrigger.CollisionData
		{
			public Vector3 startPos;
			public Vector3 direction;
			public int hitFx;
		}

		public enum AttackType
		{
			forwardThrust,
			lateralSlice
		}

		[System.Serializable]
		public struct AttackHitFxData
		{
			public AttackType attackType;

			/// <summary>
			/// Range that clamps the swing's Y component when the hit fx direction is built in
			/// _GetHitFxForward.
			/// </summary>
			[FloatRange(-1, 1)]
			public RangedFloat inheritY;
		}

		/// <summary>
		/// Overrides _parameters only when paramsKey is non-empty. Each trigger present is given
		/// owner and team, subscribed to hits and damage, then disabled with its rigidbody hidden
		/// until a StartAttack command. The primary branch also stores the weapon's lossy scale as
		/// the reference for _GetWeaponScaleFactor.
		/// </summary>
		public override void Setup(AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup(owner, itemId, paramsKey);

			if (!string.IsNullOrEmpty(paramsKey))
			{
				_parameters = MatchMode.Parameters.GetHeroWeapon(paramsKey);
			}

			if (attackDamageTrigger)
			{
				attackDamageTrigger.Owner = owner.player.Id;
				attackDamageTrigger.TeamId = owner.player.character.RoomPlayer.TeamId;
				attackDamageTrigger.OwnerAvatarState = owner;
				attackDamageTrigger.CollisionEvent += OnAttackHit;
				attackDamageTrigger.enabled = false;
				attackRigidbody.gameObject.SetActive(false);
				attackDamageTrigger.DamageEvent += OnDamageEvent;
	
				_weaponGeo = (AvatarState.avatar.Weapon as HeroWeapon_Melee).WeaponGeometry;
				_originalWeaponScale = _weaponGeo.lossyScale;

			}

			if (attackDamageTriggerAlt)
			{
				attackDamageTriggerAlt.Owner = owner.player.Id;
				attackDamageTriggerAlt.TeamId = owner.player.character.RoomPlayer.TeamId;
				attackDamageTriggerAlt.OwnerAvatarState = owner;
				attackDamageTriggerAlt.CollisionEvent += OnAttackHit;
				attackDamageTriggerAlt.enabled = false;
				attackRigidbodyAlt.gameObject.SetActive(false);
				attackDamageTriggerAlt.DamageEvent += OnDamageEvent;

				_weaponGeoAlt = (AvatarState.avatar.Weapon as HeroWeapon_Melee).OtherWeaponGeometry;
			}
			SetupColliders();
		}

		/// <summary>
		/// The base handler runs first for every command. In StartAttack, ids[0] == 1 marks a heavy
		/// attack. Damage is truncated to int after scaling: attackDamage 20 with a multiplier of
		/// 1.25 gives 25. A heavy attack counts as CriticalAttack but keeps damageMultiplier 1
		/// unless the crit roll also succeeds.
		/// </summary>
		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData eventData)
		{
			base.EffectCommandHandler(eventData);

			switch (eventData.commandId)
			{
				case ((ushort)Event.StartAttack):
					{
						AvatarItem.EffectParamsEventData paramsEventData = eventData as AvatarItem.EffectParamsEventData;
						if (paramsEventData == null)
						{
							return;
						}
						attackDamageTrigger.enabled = true;
						attackRigidbody.gameObject.SetActive(true);

						var heavy = paramsEventData.ids[0] == 1;
						_attackType = paramsEventData.ids[0];
						var critRoll = Random.value < (_parameters as HeroWeaponParams_Melee).critChance;
						var damage = paramsEventData.ids[0] == 1 ? (_parameters as HeroWeaponParams_Melee).attackDamageHeavy : (_parameters as HeroWeaponParams_Melee).attackDamage;
						attackDamageTrigger.damageType = critRoll || heavy ? DamageType.CriticalAttack : DamageType.PrimaryAttack;
						attackDamageTrigger.rageLevel = HeroRageLevel.None;
						attackDamageTrigger.damage = (int)(damage * _GetDamageMultiplierAbsolute());
						attackDamageTrigger.damageMultiplier = critRoll ? (_parameters as HeroWeaponParams_Melee).critDamage : 1.0f;
						attackDamageTrigger.rage = heavy ? (int)(_parameters as HeroWeaponParams_Melee).attackRageHeavy : (int)(_parameters as HeroWeaponParams_Melee).attackRage;
						if (attackDamageTrigger.damageType == DamageType.PrimaryAttack || attackDamageTrigger.damageType == DamageType.CriticalAttack)
						{
							attackDamageTrigger.damageRate = attackDamageRate;
						}

						_attackEventData.type = attackDamageTrigger.damageType;
						_attackEventData.heavy = heavy;
						GameManagers.Events.Trigger("AttackAttempt", _attackEventData);

						// Hammer-style weapons get one immediate capsule test at start. It is
						// centred one capsule radius back from the scaled tip: weaponLength 10 at
						// scale 1 with radius 3 puts it 7 units along the weapon.
						if (useExperimentalCollision && hammerStyle)
						{
							_ExperimentalHit(attackDamageTrigger, _weaponGeo.position + _weaponGeo.forward * (weaponLength * _GetWeaponScaleFactor(_weaponGeo.lossyScale) - sliceCapsuleRadius), _weaponGeo.forward, sliceCapsuleRadius);
						}
						break;
					}

				case ((ushort)Event.EndAttack):
					{
						_attackType = -1;
						attackDamageTrigger.enabled = false;
						attackRigidbody.gameObject.SetActive(false);
						break;
					}

				case ((ushort)Event.StartAttackAlt):
					{
						attackDamageTriggerAlt.enabled = true;
						attackRigidbodyAlt.gameObject.SetActive(true);

						var paramsEventData = eventData as AvatarItem.EffectParamsEventData;
						var heavy = paramsEventData.ids[0] == 1;

						_attackTypeAlt = paramsEventData.ids[0];
						var critRoll = Random.value < (_parameters as HeroWeaponParams_Melee).critChance;
						var damage = paramsEventData.ids[0] == 1 ? (_parameters as HeroWeaponParams_Melee).attackDamageHeavy :(_parameters as HeroWeaponParams_Melee).attackDamage;
						attackDamageTriggerAlt.damageType = critRoll || heavy ? DamageType.CriticalAttack : DamageType.PrimaryAttack;
						attackDamageTriggerAlt.rageLevel = HeroRageLevel.None;
						attackDamageTriggerAlt.damage = (int)(damage * _GetDamageMultiplierAbsolute());
						attackDamageTriggerAlt.damageMultiplier = critRoll ? (_parameters as HeroWeaponParams_Melee).critDamage : 1.0f;
						attackDamageTriggerAlt.rage = (int)(_parameters as HeroWeaponParams_Melee).attackRage;
						if (attackDamageTriggerAlt.damageType == DamageType.PrimaryAttack || attackDamageTriggerAlt.damageType == DamageType.CriticalAttack)
						{
							attackDamageTriggerAlt.damageRate = attackDamageRateAlt;
						}
						       
						_attackEventData.type = attackDamageTriggerAlt.damageType;
						_attackEventData.heavy = heavy;
						GameManagers.Events.Trigger("AttackAttempt", _attackEventData);

						break;
					}

				case ((ushort)Event.EndAttackAlt):
					{
						_attackTypeAlt = -1;
						attackDamageTriggerAlt.enabled = false;
						attackRigidbodyAlt.gameObject.SetActive(false);
						break;
					}

				case ((ushort)Event.RageAttackRanged):
					{
						// Rage is spent as the ability starts; RageAbilityStart at Level2 is
						// matched by RageAbilityEnd in OnSpecialProjectileEnd.
						_ownerState.RagePoints = 0;
						StartCoroutine(RangedSpecialAttackRoutine(eventData as AvatarItem.EffectParamsEventData));
						GameManagers.Events.Trigger("RageAbilityStart", HeroRageEventData.Create(_ownerState.player.character.RoomPlayer, HeroRageLevel.Level2));
						break;
					}

				case ((ushort)Event.RageShield):
					{
						_ownerState.RagePoints = 0;
						AvatarState.ModifierStack.AddModifier(shieldParams.name, _ownerState.Id);
						GameManagers.Events.Trigger("RageAbilityStart", HeroRageEventData.Create(_ownerState.player.character.RoomPlayer, HeroRageLevel.Level1));
						break;
					}

				// These commands are accepted with no action so they do not reach the error log in
				// default.
				case ((ushort)Event.SpecialAttackEnd):
				case c_weaponFlashOn:
				case c_weaponFlashOff:
					{
						break;
					}

				default:
					{
						Debug.LogErrorFormat("Hero Sword Effect event not recognised: {0}", eventData.commandId);
						break;
					}

			}
		}

		/// <summary>
		/// In experimental mode the hit point is the closest point on the hit collider to the last
		/// tip sample, not the trigger's own collision point.
		/// </summary>
		protected virtual void OnAttackHit(DamageTrigger.CollisionData data)
		{
			if (data.receiver != null)
			{
				bool isBoss = false;
				if (PlayerEntity.bossPlayer != null)
				{
					isBoss = data.receiver.playerCollision != null && data.receiver.playerCollision.owner == PlayerEntity.bossPlayer.AvatarState;
				}

				// X carries the damage done, with its sign negated for the boss player: 40 damage
				// with multiplier 1.5 gives 60, or -60 against the boss. Y carries the damage type
				// as a float.
				_damageEventData.value = new Vector2(data.trigger.damage * data.trigger.damageMultiplier * (isBoss ? -1 : 1), (float)data.trigger.damageType);
				
				Vector3 position;
				if (useExperimentalCollision)
				{
					position = data.trigger == attackDamageTriggerAlt ? _currentHitCollider.ClosestPoint(_lastDeltaPositionAlt) : _currentHitCollider.ClosestPoint(_lastDeltaPosition);
				}
				else
				{
					position = data.collisionPoint;
				}

				var normal = data.trigger == attackDamageTriggerAlt ? (_oldPosAlt - _oldPos2Alt) : (_oldPos - _oldPos2);
				// hitFxType needs an entry for each attack id sent; Mathf.Abs keeps the -1 left by
				// EndAttack from indexing below zero.
				var forward = data.trigger == attackDamageTriggerAlt ? _GetHitFxForward(hitFxType[Mathf.Abs(_attackTypeAlt)], normal.normalized, (position - _weaponGeoAlt.position).normalized) : _GetHitFxForward(hitFxType[Mathf.Abs(_attackType)], normal.normalized, (position - _weaponGeo.position).normalized);

				GameManagers.Fx.Play(FxTarget.Everyone, (int)(_parameters as HeroWeaponParams_Melee).hit, new GameFxManager.PlayFxData(AvatarState.Id, new[] {position, forward}), out var fxId);


				if (data.trigger == attackDamageTrigger)
				{
					SendEffectEvent(AvatarWeaponEffect.c_ItemEffectEvent_Hit, _damageEventData);
				}

				else if (data.trigger == attackDamageTriggerAlt)
				{
					SendEffectEvent(AvatarWeaponEffect.c_ItemEffectEvent_HitAlt, _damageEventData);
				}
			}
		}

		/// <summary>
		/// The cast relies on the trigger data being the CollisionData that
		/// RangedSpecialAttackRoutine stored. The fx normal points back against the projectile's
		/// travel. The Hit event is sent even when no receiver was hit.
		/// </summary>
		protected void OnSpecialAttackHit(DamageTrigger.CollisionData data)
		{
			if (data.receiver != null)
			{
				CollisionData collisionData = data as CollisionData;
				var hitpoint = collisionData.collisionPoint;
				var normal = (-collisionData.direction).normalized;
				GameManagers.Fx.Play(FxTarget.Everyone, GameFxManager.c_InvalidId, collisionData.hitFx, new GameFxManager.PlayFxData(AvatarState.Id, new[] {hitpoint, normal, Vector3.one}, null, new GameFxManager.DamageFxData {dmgType = (int)data.trigger.damageType, damage = Mathf.RoundToInt(data.trigger.damage * data.trigger.damageMultiplier)}, -1));
			}

			SendEffectEvent(AvatarWeaponEffect.c_ItemEffectEvent_Hit, null);
		}

		/// <summary>
		/// The projectile starts 5 units above the avatar. It is given velocity moveDir / timeout,
		/// with the timeout passed in the X of the third vector: distance 30 over 1.5 s gives 20
		/// units per second. The coroutine then only waits out the timeout.
		/// </summary>
		private IEnumerator RangedSpecialAttackRoutine(AvatarItem.EffectParamsEventData eventData)
		{
			_attackEventData.type = DamageType.RageAttack;
			GameManagers.Events.Trigger("AttackAttempt", _attackEventData);

			var startPos = AvatarState.transform.position + Vector3.up * 5.0f;
			var moveDir = AvatarState.transform.forward * (_parameters as HeroWeaponParams_Melee).specialAttackRangedDistance;
			var timeout = (_parameters as HeroWeaponParams_Melee).specialAttackRangedTime;
			CollisionData collisionData = new CollisionData { direction = moveDir, startPos = startPos, hitFx = (int)(_parameters as HeroWeaponParams_Melee).specialAttackHit };
			int hitfx = (int)(_parameters as HeroWeaponParams_Melee).specialAttack;
			
			var proj = specialAttackBullets.Get<Projectile>();
			if (proj.ModTrigger)
			{
				proj.ModTrigger.ownerId = _ownerState.Id;
				proj.ModTrigger.enabled = true;
			}
			proj.maxAlivetime = timeout;
			// OnSpecialProjectileEnd removes this handler again, so a pooled projectile that is
			// reused does not build up handlers.
			proj.endOfLifeCallback += OnSpecialProjectileEnd;
			proj.DamageTrigger.Owner = _ownerState.Id;
			proj.DamageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
			proj.DamageTrigger.OwnerAvatarState = _ownerState;
			proj.DamageTrigger.damage = (int)((_parameters as HeroWeaponParams_Melee).specialAttackDamage * _GetDamageMultiplierAbsolute());
			proj.DamageTrigger.rage = 0;
			proj.DamageTrigger.damageType = DamageType.RageAttack;
			proj.DamageTrigger.customData = (collisionData);
			proj.DamageTrigger.DamageEvent += OnDamageEvent;
			proj.Play(_ownerState.player, new[] {startPos, moveDir / timeout, Vector3.zero.WithX(timeout)}, OnSpecialAttackHit, hitfx, 0);
			yield return new WaitForSeconds(timeout);
		}

		/// <summary>
		/// Ends the Level2 rage ability begun by the RageAttackRanged command.
		/// </summary>
		private void OnSpecialProjectileEnd(Projectile obj)
		{
			obj.endOfLifeCallback -= OnSpecialProjectileEnd;

			_rageEventData.level = HeroRageLevel.Level2;
			GameManagers.Events.Trigger("RageAbilityEnd", HeroRageEventData.Create(_ownerState.player.character.RoomPlayer, HeroRageLevel.Level2));
		}

		public void ShieldBreakCommand()
		{
			SendEffectEvent((ushort)Event.BreakShield, AvatarItemEffect.EventData.c_Empty);
		}

		/// <summary>
		/// Returns how far pos is from being in reach, measured on the XZ plane. For PrimaryAttack,
		/// reach is the distance from this transform to the unscaled blade tip: a target 12 away
		/// with an 8-unit reach gives 4. SecondaryAttack doubles the reach, so the same case gives
		/// 0. RageAttack uses the distance to the forward ray, and any other type gives
		/// float.MaxValue.
		/// </summary>
		public override float GetDistanceToDamage(Vector3 pos, Vector3 targetPos, DamageType damageType)
		{
			switch (damageType)
			{
				case DamageType.PrimaryAttack:
					_bladeTip = _weaponGeo.position + _weaponGeo.forward * weaponLength;

					float distBack = VectorMath.V3DeltaMagnitudeXZ(_transform.position, _bladeTip);
					return Mathf.Max(0f, VectorMath.V3DeltaMagnitudeXZ(pos, _transform.position) - distBack);
				case DamageType.SecondaryAttack:
					_bladeTip = _weaponGeo.position + _weaponGeo.forward * weaponLength; 
					float distBackS = 2 * VectorMath.V3DeltaMagnitudeXZ(_transform.position, _bladeTip);
					distBackS = Mathf.Max(0f, VectorMath.V3DeltaMagnitudeXZ(pos, _transform.position) - distBackS);
					return distBackS;
				case DamageType.RageAttack:
					return VectorMath.V3DistanceToForwardRay(_transform, pos);
			}

			return float.MaxValue;
		}

		/// <summary>
		/// Without experimental collision, the rigidbodies are detached from the hierarchy and
		/// follow the weapon only through MovePosition and MoveRotation in FixedUpdate.
		/// </summary>
		private void SetupColliders()
		{

			if (attackRigidbody != null && !useExperimentalCollision)
			{
				attackRigidbody.transform.SetParent(null);
				attackDamageTrigger.enabled = false;
			}

			if (attackRigidbodyAlt != null && !useExperimentalCollision)
			{
				attackRigidbodyAlt.transform.SetParent(null);
				attackDamageTriggerAlt.enabled = false;
			}
		}

		/// <summary>
		/// Only the primary trigger is swept; the Alt rigidbody is just moved in non-experimental
		/// mode.
		/// </summary>
		private void FixedUpdate()
		{
			if (useExperimentalCollision)
			{
				if (attackDamageTrigger)
				{
					_oldPos2 = _oldPos;
					_oldPos = _weaponGeo.position + _weaponGeo.forward * weaponLength;

					if (_attackType >= 0)
					{
						// Example with sliceDelta 3, a tip move of 7 and an overshoot of 0:
						// samples fall at fractions 0, 3/7 and 6/7 of the step. The loop stops at
						// 9, and 2 is carried into the next step.
						var delta = VectorMath.V3DeltaMagnitude(_lastDeltaPosition, _oldPos);
						if (delta > sliceDelta)
						{
							while (_sliceOvershoot <= delta)
							{
								var milestone = _sliceOvershoot / delta;
								var posStart = Vector3.Slerp(_weaponOldPos, _weaponGeo.position, milestone);
								var rotStart = Quaternion.Slerp(_weaponOldRot, _weaponGeo.rotation, milestone);
								var scaleStart = Vector3.Slerp(_waponOldScale, _weaponGeo.lossyScale, milestone);

								var weaponScaling = _GetWeaponScaleFactor(scaleStart);
								var posEnd = posStart + rotStart * Vector3.forward * weaponLength * weaponScaling;

								if (hammerStyle)
								{
									if (!_firstSlice)
									{
										var colPos = posStart + rotStart * Vector3.forward * (weaponLength * weaponScaling - sliceCapsuleRadius);
										// The hammer capsule is aimed along the tip's path since
										// the previous sample, with a span of half of sliceDelta.
										var dir = (_lastDeltaPosition - posEnd).normalized;
										
										_ExperimentalHit(attackDamageTrigger, colPos, dir, sliceDelta * 0.5f);
									}
								}
								else
								{
									if (!_firstSlice)
									{
										var weaponEndDir = (posEnd - posStart).normalized;
										var lastDeltaDir = (_lastDeltaPosition - posStart).normalized;
										// Slice mode sweeps a capsule from the current sample's
										// tip back to the previous sample's tip, each end pulled
										// one radius inward.
										_ExperimantalSlice(attackDamageTrigger, posEnd - weaponEndDir * sliceCapsuleRadius, _lastDeltaPosition - lastDeltaDir * sliceCapsuleRadius);
									}
								}

								_lastDeltaPosition = posEnd;
								_firstSlice = false;

								_sliceOvershoot += sliceDelta;
							}

							_sliceOvershoot -= delta;
						}
					}
					else
					{
						_firstSlice = true;
						_lastDeltaPosition = _oldPos;
						_sliceOvershoot = 0.0f;
					}

					// Stored after sampling, so the next step interpolates from this step's pose.
					_weaponOldPos = _weaponGeo.position;
					_weaponOldRot = _weaponGeo.rotation;
					_waponOldScale = _weaponGeo.lossyScale;
				}
			}
			else
			{
				if (attackRigidbody != null)
				{
					attackRigidbody.MovePosition(_weaponGeo.position);
					attackRigidbody.MoveRotation(_weaponGeo.rotation);
				}

				if (attackRigidbodyAlt != null)
				{
					attackRigidbodyAlt.MovePosition(_weaponGeoAlt.position);
					attackRigidbodyAlt.MoveRotation(_weaponGeoAlt.rotation);
				}
			}
		}

		protected virtual void _ExperimantalSlice(DamageTrigger trigger, Vector3 posStart, Vector3 posEnd)
		{
			// The count minus one is the last filled index, so no hits gives -1 and the loop does
			// not run.
			int hitCol = Physics.OverlapCapsuleNonAlloc(posStart, posEnd, sliceCapsuleRadius, _colOutArray, damageMask) - 1;

			for (int i = hitCol; i >= 0; i--)
			{
				var col = _colOutArray[i];
				if (col != null)
				{
					_currentHitCollider = col;
					trigger.OnTriggerEnter(col);
				}
			}
		}

		/// <summary>
		/// Builds a capsule centred on posCenter that extends span / 2 each way along direction: a
		/// span of 3 runs from 1.5 ahead to 1.5 behind.
		/// </summary>
		protected virtual void _ExperimentalHit(DamageTrigger trigger, Vector3 posCenter, Vector3 direction, float span)
		{
			var dir = direction.normalized;
			var posStart = posCenter + dir * span * 0.5f;
			var posEnd = posCenter - dir * span * 0.5f;

			var hitCol = Physics.OverlapCapsuleNonAlloc(posStart, posEnd, sliceCapsuleRadius, _colOutArray, damageMask) - 1;

			for (int i = hitCol; i >= 0; i--)
			{
				var col = _colOutArray[i];
				if (col != null)
				{
					_currentHitCollider = col;
					trigger.OnTriggerEnter(col);
				}
			}
		}

		/// <summary>
		/// Ratio of the current Z lossy scale to the scale captured in Setup: 1.5 against 1 gives
		/// 1.5, so a 10-unit weapon reaches 15.
		/// </summary>
		protected float _GetWeaponScaleFactor(Vector3 currentScaleFactor)
		{
			return currentScaleFactor.z / _originalWeaponScale.z;
		}

		/// <summary>
		/// forwardThrust flips the hit direction to agree with the swing, and lateralSlice uses the
		/// horizontal side vector flipped the same way. The swing's Y is then clamped into
		/// inheritY: a swing Y of 0.8 with a range of [-0.2, 0.2] gives 0.2, before the result is
		/// normalized.
		/// </summary>
		private Vector3 _GetHitFxForward(AttackHitFxData attackTypeData, Vector3 sliceDelta, Vector3 hitDirection)
		{
			Vector3 baseVector;
			switch (attackTypeData.attackType)
			{
				case AttackType.forwardThrust:
					baseVector = hitDirection * Mathf.Sign(VectorMath.V3Dot(sliceDelta, hitDirection));
					break;

				case AttackType.lateralSlice:
					VectorMath.V3Cross(hitDirection, Vector3.up, out var sideDir);
					baseVector = sideDir * Mathf.Sign(VectorMath.V3Dot(sliceDelta, sideDir));
					break;

				default:
					baseVector = sliceDelta;
					break;
			}

			baseVector = baseVector.WithY(Mathf.Clamp(sliceDelta.y, attackTypeData.inheritY.min, attackTypeData.inheritY.max));
			
			return baseVector.normalized;
		}

		protected Vector2EventData _damageEventData = new Vector2EventData(Vector2.one);

		private Vector3 _bladeTip = Vector3.zero;

	}
}
