/*
 * Runs a gatling-gun ability on the master copy of an avatar. Command ids arrive in
 * EffectCommandHandler, which opens a timed ability window. While the trigger is held, Update
 * fires pooled projectiles, and the fire rate rises as the barrel warms and falls as it cools.
 * State changes go back out as item effect events for every client to replay. The cooldown is
 * reset to its maximum on activation and counts down only while the ability is inactive.
 */
using TalviNix.Utils;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
	public class AbilityItemEffect_Gatling : AbilityItemEffect
	{
		/// <summary>
		/// The integer values travel as command and event ids between this effect and
		/// AbilityItem_Gatling, so reordering or inserting members changes what both sides read;
		/// the first four are requests and the rest are results.
		/// </summary>
		public enum ItemEvents
		{
			activationReq,
			shootReq,
			stopShootReq,
			deactivationReq,
			abilityActive,
			gunStartedFiring,
			shotFired,
			gunStoppedFiring,
			abilityInactive
		}

		public ObjectPool primaryAmmo;
		public GameFxAssetReference effect;
		public GameFxAssetReference hit;

		AbilityItemParams_Gatling _config;
		HeroModifierStack _heroStack;
		HeroBehaviour_Gatling _gatlingBehaviour;
		GatlingGunGeometry _gunGeometry;

		/// <summary>
		/// Seconds of barrel warm-up, kept between 0 and maxSpinUpTime; it drives both the fire
		/// rate and the spread.
		/// </summary>
		float _warmTime = 0;
		bool _abilityActive = false;
		bool _gunIsFiring = false;
		float _gunReloadTime = 0;
		float _headingAngle = 0;
		float _spreadRotatorAngle = 0;
		Vector3[] _motionParams;

		protected override void Awake()
		{
			base.Awake();
			_motionParams = new Vector3[2];
		}

		private void Update()
		{
			if (this.AvatarState == null) { return; }
			if (this.AvatarState.isMaster)
			{
				if ((GameManagers.Match != null) &&
					(GameManagers.Match.GetState() == MatchManager.State.PLAY) &&
					(this._ownerState.CurrentState != AvatarState.State.Dead))
				{
					if (_abilityActive)
					{
						if (_gunIsFiring && _gatlingBehaviour.PlayerCanShoot)
						{
							if (_gunReloadTime > 0)
							{
								_gunReloadTime -= Time.deltaTime;
							}
							else
							{
								FireProjectile(_gunGeometry.firePoint);
								_spreadRotatorAngle += _config.barrelRotatePerShot;
								this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.shotFired);
								// The interval is the inverse of shots per second: with a curve
								// value of 0.5 and a maxFireRate of 20, 1 / (0.5 * 20) gives 0.1
								// s.
								_gunReloadTime = 1f / (_config.fireRateSpinUp.Evaluate(_warmTime) * _config.maxFireRate);
							}
							_warmTime = Mathf.Clamp(_warmTime + Time.deltaTime, 0, _config.maxSpinUpTime);
							// Capping the pending wait at the interval for the new warm time lets
							// spin-up shorten a wait that was set while the barrel was colder.
							_gunReloadTime = Mathf.Clamp(_gunReloadTime, 0, 1f / (_config.fireRateSpinUp.Evaluate(_warmTime) * _config.maxFireRate));
						}
						else
						{
							// Cooling runs maxSpinDownMultiplier times faster than warming, and
							// the wait is reset so the first shot after a pause uses the cooled
							// rate.
							_warmTime = Mathf.Clamp(_warmTime - Time.deltaTime * _config.maxSpinDownMultiplier, 0, _config.maxSpinUpTime);
							_gunReloadTime = 1f / (_config.fireRateSpinUp.Evaluate(_warmTime) * _config.maxFireRate);
						}

					}
					else
					{
						// Cooldown ticks only in this branch, so it effectively starts when the
						// ability window ends.
						this.AvatarState.CooldownRemaining = Mathf.Clamp(this.AvatarState.CooldownRemaining - Time.deltaTime, 0, this.AvatarState.maxCooldown);
						_warmTime = 0;
					}

				}
			}
		}

		private float _GetSpreadAngle()
		{
			// The sine term swings with the barrel angle, which advances barrelRotatePerShot per
			// shot (at 15 degrees the pattern repeats every 24 shots), plus a random term; the sum
			// is scaled by the warm fraction, so a cold barrel fires straight.
			return ((Mathf.Sin(Mathf.Deg2Rad * _spreadRotatorAngle) * _config.maxSpreadAngle * 0.5f) + (UnityEngine.Random.value * _config.maxSpreadAngle * 0.5f - 1)) * _warmTime / _config.maxSpinUpTime;
		}

		public override void Setup(AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup(owner, itemId, paramsKey);

			_config = (AbilityItemParams_Gatling)this._parameters;
			_gunGeometry = ((HeroGeometry)AvatarState.avatar.Geometry).GetComponentInChildren<GatlingGunGeometry>();

			_gatlingBehaviour = ((HeroAvatar)AvatarState.avatar).GetBehaviour(typeof(HeroBehaviour_Gatling)) as HeroBehaviour_Gatling;

			AvatarState.maxCooldown = _config.cooldown;
			AvatarState.CooldownRemaining = AvatarState.maxCooldown;

			_heroStack = _ownerState.ModifierStack as HeroModifierStack;
		}

		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData eventData)
		{
			base.EffectCommandHandler(eventData);
			switch ((ItemEvents)eventData.commandId)
			{
				case ItemEvents.activationReq:
					if (!_abilityActive)
					{
						if (this.AvatarState.CooldownRemaining <= 0)
						{
							AvatarState.CooldownRemaining = AvatarState.maxCooldown;

							_abilityActive = true;
							// AbilityRoutine, started below, overwrites this with activationTime
							// before its first yield, so the first shot waits that long.
							_gunReloadTime = 1f / (_config.fireRateSpinUp.Evaluate(0) * _config.maxFireRate);
							GameManagers.Events.Trigger("ClassAbilityStart", Events.AbillityEventData.Create(_ownerState.player.character.RoomPlayer));
							StartCoroutine(AbilityRoutine());
						}
						else
						{
							_RecheckCooldown();
						}
					}
					break;
				case ItemEvents.shootReq:
					if (_abilityActive)
					{
						this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.gunStartedFiring);
						_gunIsFiring = true;
					}
					break;
				case ItemEvents.stopShootReq:
					if (_abilityActive)
					{
						this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.gunStoppedFiring);
						_gunIsFiring = false;
					}
					break;
				case ItemEvents.deactivationReq:
					if (_abilityActive)
					{
						_gunIsFiring = false;
						_abilityActive = false;
						// Stopping AbilityRoutine here keeps its timed end from broadcasting
						// abilityInactive a second time later.
						StopAllCoroutines();
						this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.abilityInactive);
					}
					break;
			}
		}

		protected override void OnResyncRequest()
		{
			base.OnResyncRequest();
			if (_abilityActive)
			{
				// Rebroadcasting abilityActive lets clients that resync pick up a window that is
				// already open.
				this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.abilityActive);
			}
		}

		public override float GetDistanceToDamage(Vector3 pos, Vector3 targetPos, DamageType damageType)
		{
			if (damageType == DamageType.SecondaryAttack)
			{
				return VectorMath.V3DistanceToForwardRay(this.transform, pos);
			}
			else
			{
				return float.MaxValue;
			}
		}

		private void FireProjectile(Transform firePoint)
		{
			Projectile proj;
			var start = _gunGeometry.firePoint.position;
			// The heading is the avatar geometry's yaw plus the spread angle, turned about the up
			// axis, so shots stay horizontal.
			var dir = Quaternion.AngleAxis(_ownerState.avatar.Geometry.transform.rotation.eulerAngles.y + _GetSpreadAngle(), Vector3.up) * Vector3.forward;

			proj = primaryAmmo.Get<Projectile>();
			proj.stopOnFirstHit = true;
			proj.DamageTrigger.Owner = _ownerState.Id;
			proj.DamageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
			proj.DamageTrigger.OwnerAvatarState = _ownerState;
			// Damage is truncated to an int: 10 * 1.25 gives 12.
			proj.DamageTrigger.damage = (int)(_config.damage * _heroStack.GetResource(ModifierStack.ModifiableParameters.AbilityDamageMultiplier));
			proj.DamageTrigger.rage = 0;
			proj.DamageTrigger.damageType = DamageType.SecondaryAttack;

			if(proj.ModTrigger)
				proj.ModTrigger.enabled = false;

			_motionParams[0] = start + dir * 3f;
			_motionParams[1] = dir * _config.projectileSpeed;

			proj.Play(_ownerState.player, _motionParams, null, (int)effect, (int)hit);
		}

		IEnumerator AbilityRoutine()
		{
			this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.abilityActive);

			_gunReloadTime = _config.activationTime;
			// After duration seconds the window closes on its own, unless deactivationReq has
			// already stopped this coroutine.
			yield return new WaitForSeconds(_config.duration);

			_abilityActive = false;
			_gunIsFiring = false;
			this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.abilityInactive);
		}

	}
}
