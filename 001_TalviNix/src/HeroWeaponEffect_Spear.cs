/*
 * Spear weapon effect that turns damage blocked during a parry into charge for the next light
 * shot. Parry start and end commands toggle DamageProtection, and while it is on, pre-mitigation
 * damage accumulates into _damageCollected and maps to ChargeLevel. When a primary or critical
 * projectile launches, the collected charge raises its rage, speed and damage. Above charge level
 * 1, it also becomes a piercing lighting spear whose damage pool, tracked in three dictionaries,
 * drains on each hit with life steal. Rage level 2 projectiles detonate after a delay into a ring
 * of mini projectiles. Setup must run before the handlers, because it creates the dictionaries and
 * subscribes to the owner's events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class HeroWeaponEffect_Spear : HeroWeaponEffect_Ranged
	{
		[Space]
		public ObjectPool lightingSpearPool;

		/// <summary>
		/// The parry start and end ids arrive as effect command ids; the charge level, parry
		/// feedback and life steal ids are sent out through SendEffectEvent.
		/// </summary>
		[Space]
		public const ushort c_parryStartReq = 70;
		public const ushort c_parryEndReq = 71;
		public const ushort c_parrySuccessFeedback = 74;
		public const ushort c_chargeLevel = 75;
		public const ushort c_lifeSteal = 76;

		private bool _damageProtection;
		private int _damageCollected;
		/// <summary>
		/// Setup writes 0 straight to this field, bypassing ChargeLevel, so no event is sent for
		/// the initial value.
		/// </summary>
		private int _chargeLevel = -1;

		private HeroAvatarState _hAS;
		private Coroutine _parryRoutine;
		private HeroWeaponParams_Spear _spearParam;


		/// <summary>
		/// Maps a trigger back to its projectile, because the damage callback receives only the
		/// trigger; all three dictionaries are filled together at launch and emptied together at
		/// end of life.
		/// </summary>
		private Dictionary<DamageTrigger, Projectile> _basicLightingSpears;

		//<Projectile, amount remaining to be absorbed>
		private Dictionary<Projectile, float> _lightingPools;
		//<Projectile, amount of shield clashed / total shield>
		private Dictionary<Projectile, float> _chargePools;

		/// <summary>
		/// The same-value guard keeps megaDamageProtections balanced, one increment per enable.
		/// Turning off resets the multiplier to 1 and the stop priority to Low, rather than
		/// restoring earlier values.
		/// </summary>
		public bool DamageProtection
		{
			get { return _damageProtection; }
			protected set
			{
				if (_damageProtection == value)
					return;

				_damageProtection = value;
				if (value)
				{
					_hAS.megaDamageProtections++;
					_hAS.nonRageDamageTakenMultiplier = 0.2f;
					_hAS.PlayerCollision.ToEachDamageReceiver(dr => dr.stopProjectilesUpToPriority = DamagePriority.High);
				}
				else 
				{
					_hAS.megaDamageProtections--;
					_hAS.nonRageDamageTakenMultiplier = 1f;
					_hAS.PlayerCollision.ToEachDamageReceiver(dr => dr.stopProjectilesUpToPriority = DamagePriority.Low);
				}
			}
		}


		/// <summary>
		/// Sends a c_chargeLevel effect event carrying the new value, but only when the value
		/// actually changes.
		/// </summary>
		public int ChargeLevel //bend amount
		{
			get { return _chargeLevel; }
			set
			{
				if (_chargeLevel == value)
					return;

				_chargeLevel = value;
				SendEffectEvent(c_chargeLevel, new IntEventData(_chargeLevel));
			}
		}

		/// <summary>
		/// base.Setup runs first so that _parameters exists before the cast; _spearParam is null
		/// when the parameters are not HeroWeaponParams_Spear.
		/// </summary>
		public override void Setup(AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup(owner, itemId, paramsKey);

			_basicLightingSpears = new Dictionary<DamageTrigger, Projectile>();
			_chargePools = new Dictionary<Projectile, float>();
			_lightingPools = new Dictionary<Projectile, float>();

			_spearParam = _parameters as HeroWeaponParams_Spear;
			_hAS = (owner as HeroAvatarState);
			owner.OnDamagePremitigation += _OnDamagePremitigation;
			_hAS.OnStateChanged += _OnAvatarStateChanged;
			_chargeLevel = 0;
			_damageCollected = 0;
		}


		/// <summary>
		/// On death, stored charge is discarded; ChargeLevel sends an event only if it was not
		/// already 0.
		/// </summary>
		private void _OnAvatarStateChanged(AvatarState avatarState)
		{
			var newState = avatarState.CurrentState;
			if (newState == AvatarState.State.Dead)
			{
				ChargeLevel = 0;
				_damageCollected = 0;
			}
		}

		/// <summary>
		/// Damage is truncated before it is added, so 12.7 adds 12. For example, with
		/// shieldBlockAmmount 100 and chargeLevels 3, a total of 40 gives 0.4 × 3 = 1.2, ceiled to
		/// 2. A total of 120 gives 3.6, ceiled to 4 and clamped to 3. Feedback is sent only when
		/// the level changes.
		/// </summary>
		private void _OnDamagePremitigation(EntityId attackerId, EntityId receiverId, float damage, DamageType type, bool breakShield)
		{
			if (!_damageProtection)
				return;

			_damageCollected = _damageCollected + (int)damage; //Collecting blocked shield

			//Ceil to count partial shield progress as a charge level
			int newBendAmount = Mathf.CeilToInt(Mathf.Max(_damageCollected / (float)_spearParam.shieldBlockAmmount, 0f) * _spearParam.chargeLevels);
			newBendAmount = Mathf.Clamp(newBendAmount, 0, _spearParam.chargeLevels);

			if (newBendAmount != _chargeLevel)
			{
				ChargeLevel = newBendAmount;
				SendEffectEvent(c_parrySuccessFeedback, null);
			}
		}

		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData eventData)
		{
			switch (eventData.commandId)
			{
				case c_parryStartReq:
					DamageProtection = true;
					DamageProtection = true;
					// Besides enabling protection, the parry start raises a global AttackAttempt
					// event marked as heavy with an Unknown damage type.
					_attackEventData.type = DamageType.Unknown;
					_attackEventData.heavy = true;
					GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
					break;
				case c_parryEndReq:
					DamageProtection = false;
					break;
				// Chooses the pool before base handles the launch, and the assignment persists:
				// charge above 1 uses lightingSpearPool, otherwise heavyProjectilePool.
				case (ushort)Events.LaunchProjectile:
					if (ChargeLevel > 1) //LIGHTING
						primaryProjectilePool = lightingSpearPool;
					else
						primaryProjectilePool = heavyProjectilePool;

					base.EffectCommandHandler(eventData);
					break;
				default:
					base.EffectCommandHandler(eventData);
					break;
			}
		}

		/// <summary>
		/// Plays a flak effect at the origin, then spawns rage2MiniProjectilesCount projectiles
		/// from specialProjectilePool. Each carries zero damage and zero rage and gets its own
		/// poison telegraph at its ground target. Speed runs linearly from the minimum to the
		/// maximum across the index; with 5 projectiles, index 2 gets the midpoint.
		/// </summary>
		protected void _LauchClusteredPoison(Vector3 fromPosition)
		{
			int fxHandle;
			GameManagers.Fx.Play(FxTarget.Everyone, (int)_spearParam.rage2Flak, new GameFxManager.PlayFxData(_ownerState.Id, new[]
			{
				fromPosition,
				Vector3.forward,
				new Vector3(2f, 2f, 2f) * _spearParam.rage2MiniProjectilesSpread
			}), out fxHandle, null);
			DamageType damageType = DamageType.RageAttack;
			int fx = (int)_spearParam.rage2MiniProjectileFx;
			int hitFx = (int)_spearParam.rage2AttackHit;
			int damage = 0;
			int rage = 0;
			for (int i = 0; i < _spearParam.rage2MiniProjectilesCount; i++)
			{
				float speed = Mathf.Lerp(_spearParam.rage2MiniProjectilesSpeedMin, _spearParam.rage2MiniProjectilesSpeedMax, (float)i / (_spearParam.rage2MiniProjectilesCount - 1));
				float angle = base.transform.rotation.eulerAngles.y;
				angle += (float)i / _spearParam.rage2MiniProjectilesCount * Mathf.Deg2Rad * 360f;
				Vector2 offset = _spearParam.rage2MiniProjectilesSpread * new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
				Vector3 targetPosition = fromPosition.WithY(_transform.position.y) + new Vector3(offset.x, 0f, offset.y);
				Projectile projectile = specialProjectilePool.Get<Projectile>();
				projectile.DamageTrigger.CollisionEvent += OnRage2SpecialCollision;
				GameManagers.Fx.Play(FxTarget.Everyone, (int)poisonTelegraph, new GameFxManager.PlayFxData(_ownerState.Id, new[]
				{
					targetPosition,
					Vector3.forward,
					2f * _config.rage2FlakRange * new Vector3(1f, 0f, 1f) + Vector3.up * 2f
				}), out fxHandle, null);
				projectile.stopOnFirstHit = true;
				var value = new CollisionData
				{
					damageType = damageType,
					hitFx = hitFx,
					direction = Vector3.up
				};
				projectile.DamageTrigger.damage = damage;
				projectile.DamageTrigger.rage = rage;
				projectile.DamageTrigger.damageType = damageType;
				projectile.DamageTrigger.rageLevel = HeroRageLevel.Level2;
				projectile.DamageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
				projectile.DamageTrigger.OwnerAvatarState = _ownerState;
				projectile.DamageTrigger.customData = value;
				projectile.DamageTrigger.DamageEvent += OnDamageEvent;
				projectile.endOfLifeCallback += _MiniSpecialEndOfLife;
				if (projectile.ModTrigger)
				{
					projectile.ModTrigger.ownerId = _ownerState.Id;
					projectile.ModTrigger.enabled = true;
				}
				Vector3[] initialParams = new[]
				{
					fromPosition,
					default(Vector3),
					default(Vector3)
				};
				Vector3 groundTarget = targetPosition.WithY(0f);
				// Fills slot 1 and the x of slot 2 of the launch data for an arc from the origin
				// to the ground target, using fromPosition.y + 2 as the height argument.
				MotionMath.GetBallisticArc(fromPosition, speed, groundTarget, fromPosition.y + 2f, out initialParams[1], out initialParams[2].x);
				projectile.Play(_ownerState.player, initialParams, HitCallback, fx, hitFx, null);
				// Tracked with their targets in the inherited special attack lists, like the other
				// special projectiles.
				_specialAttackBullets.Add(projectile);
				_specialAttackTargets.Add(groundTarget);
			}
		}

		/// <summary>
		/// Calls the base end-of-life handler directly, so mini projectiles skip this class's
		/// override.
		/// </summary>
		protected void _MiniSpecialEndOfLife(Projectile projectile)
		{
			base._SpecialEndOfLife(projectile);
		}

		protected override void _SpecialEndOfLife(Projectile projectile)
		{
			base._SpecialEndOfLife(projectile);
		}

		/// <summary>
		/// Rage level 2 projectiles start their detonation timer here. Primary and critical shots
		/// stop on first hit, and when charge was collected, bendFactor = collected /
		/// shieldBlockAmmount, clamped to 0 to 1. For example, 50 of 100 gives 0.5, which adds half
		/// the heavy rage and heavy damage and multiplies horizontal speed by 1 + 0.5 ×
		/// chargeShotSpeedMultiplierMax while keeping the vertical part.
		/// </summary>
		protected override void _OnProjectilePreLaunch(Projectile projectile, ref Vector3[] motionData, ref int fx, ref int hitFx, ref Vector2[] data2)
		{
			switch (projectile.DamageTrigger.damageType)
			{
				case DamageType.RageAttack:
					if (projectile.DamageTrigger.rageLevel == HeroRageLevel.Level2)
						StartCoroutine(_Rage2StopRoutine(projectile));

					break;
				case DamageType.PrimaryAttack:
				case DamageType.CriticalAttack:
					projectile.stopOnFirstHit = true;
					if (_damageCollected > 0)
					{
						float bendFactor = Mathf.Clamp01(Mathf.InverseLerp(0, _spearParam.shieldBlockAmmount, _damageCollected));

						projectile.DamageTrigger.rage += (int)(bendFactor * _spearParam.attackRageHeavy * _GetRageGainMultiplierAbsolute()); //charge will only be +rage

						Vector3 forward = motionData[1];
						motionData[1] = (forward * (1 + bendFactor * _spearParam.chargeShotSpeedMultiplierMax)).WithY(motionData[1].y);

						projectile.DamageTrigger.damage += (int)(bendFactor * _spearParam.attackDamageHeavy * _GetDamageMultiplierAbsolute());

						// Folds the multiplier into damage and resets it to 1, so the pool
						// recorded below equals the final damage.
						projectile.DamageTrigger.damage = (int)(projectile.DamageTrigger.damage * projectile.DamageTrigger.damageMultiplier);
						projectile.DamageTrigger.damageMultiplier = 1f;

						// ChargeLevel is read before the reset below. Above 1, the shot switches
						// to heavy fx, becomes CriticalAttack and pierces, and its hue from the
						// charge gradient is passed in data2[0].x.
						if (ChargeLevel > 1) //LIGHTING
						{
							fx = (int)_spearParam.heavyAttack;
							hitFx = (int)_spearParam.heavyAttackHit;
							projectile.DamageTrigger.damageType = DamageType.CriticalAttack;
							projectile.stopOnFirstHit = false;

							projectile.DamageTrigger.DamageEvent += _OnBasicLightingProjectileDamage;
							projectile.endOfLifeCallback += _OnChargedProjectileEndOfLife;

							projectile.UseExactDamageNumberValue = true;

							_basicLightingSpears[projectile.DamageTrigger] = projectile;
							_lightingPools[projectile] = projectile.DamageTrigger.damage;
							_chargePools[projectile] = bendFactor;

							var color = _spearParam.chargeGradient.Evaluate((float)_chargeLevel / _spearParam.chargeLevels);
							data2 = new[]
							{
								new Vector2()
							};
							float s, v;
							Color.RGBToHSV(color, out data2[0].x, out s, out v);
						}

						// Charge is spent on a single shot; clearing it also sends a charge level
						// event.
						_damageCollected = 0;
						ChargeLevel = 0;
					}
					break;
			}
		}

		/// <summary>
		/// Non-positive hits are ignored. While the pool exceeds the hit, the hit is subtracted
		/// from both the pool and the trigger's damage; for example, pool 100 and a hit of 30 leave
		/// 70. Otherwise the remaining pool drives life steal and the spear stops on its next hit.
		/// The method returns false in every case.
		/// </summary>
		private bool _OnBasicLightingProjectileDamage(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
		{
			if (damage <= 0)
				return false;

			Projectile projectile;
			float remainingDamagePool;
			if (_basicLightingSpears.TryGetValue(damageTrigger, out projectile)
				&& _lightingPools.TryGetValue(projectile, out remainingDamagePool))
			{
				if (remainingDamagePool > damage)
				{
					_lightingPools[projectile] = _lightingPools[projectile] - damage;
					damageTrigger.damage -= (int)damage;

					float chargeFactor;
					if (_chargePools.TryGetValue(projectile, out chargeFactor))
						_ExecuteLifesteal(damage, chargeFactor);
				}
				else
				{
					float chargeFactor;
					if (_chargePools.TryGetValue(projectile, out chargeFactor))
						_ExecuteLifesteal(remainingDamagePool, chargeFactor);

					projectile.stopOnFirstHit = true;
				}
			}

			return false;
		}

		/// <summary>
		/// Skipped once the owner is dead. For example, 1000 max hit points × charge factor 0.5 × a
		/// ratio of 0.1 restores 50 hit points, which is reported truncated to an int.
		/// </summary>
		private void _ExecuteLifesteal(float damage, float damageRatio)
		{
			if (_hAS.CurrentState == AvatarState.State.Dead)
				return;

			float lifesteal = _hAS.MaxHitPoints * damageRatio * _spearParam.chargedProjectileLifestealRatio;
			_hAS.ModifierStack.AddResource(ModifierStack.ModifiableParameters.HitPoints, lifesteal);

			SendEffectEvent(c_lifeSteal, new IntEventData((int)lifesteal));
		}

		/// <summary>
		/// Unhooks the damage callback and drops all three dictionary entries for the projectile,
		/// which ends its pool drain and life steal.
		/// </summary>
		private void _OnChargedProjectileEndOfLife(Projectile projectile)
		{
			projectile.DamageTrigger.DamageEvent -= _OnBasicLightingProjectileDamage;
			if (_basicLightingSpears.ContainsKey(projectile.DamageTrigger))
				_basicLightingSpears.Remove(projectile.DamageTrigger);

			if (_lightingPools.ContainsKey(projectile))
				_lightingPools.Remove(projectile);

			if (_chargePools.ContainsKey(projectile))
				_chargePools.Remove(projectile);
		}

		/// <summary>
		/// After the delay, a projectile still in flight is stopped and bursts into mini
		/// projectiles at its position; one that has already ended does nothing.
		/// </summary>
		private IEnumerator _Rage2StopRoutine(Projectile projectile)
		{
			yield return new WaitForSeconds(_spearParam.rage2DetonationDelay);

			if (projectile.IsPlaying)
			{
				projectile.Stop();
				this._LauchClusteredPoison(projectile.transform.position);
			}
		}
	}
}
