/*
 * Runs a boss weapon with three attacks: a wind-up followed by held gun fire, a timed melee with
 * two aimed ground telegraphs, and a rage rocket barrage. Each attack is a coroutine that raises
 * animator events on the avatar and ends by calling StopAction, which sends the matching stop
 * command as an item event. Only the local player's instance sends start and stop requests, roots
 * movement and toggles colliders. Other instances follow the gun-fire and rocket-launch events
 * that reach ItemEffectEventHandler. Setup must run first because it loads the parameters, caches
 * the avatar state, subscribes to attack phase changes and spawns the trail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TalviNix.Utils;

namespace TalviNix
{
	public class BossWeapon_Warhog : BossWeapon
	{
		#region Inspector
		/// <summary>
		/// Lerp factor in _GetDistanceReachTime: 0 keeps the unscaled time, 1 gives time divided by
		/// attack speed, and values above 1 extrapolate beyond that.
		/// </summary>
		public float movementSpeedSlowWeight = 1.2f;

		[Space]
		[Header("Primary Ranged Attack")]
		public float primaryAttackWindupTime = 1.0f;
		public float primaryAttackStopTime = 1.0f;
		public float primaryAttackWindupUpgradedTime = 1.0f;
		public float primaryAttackStopUpgradedTime = 1.0f;
		public GameObject attackTrailPrefab;

		[Header("Secondary Melee Attack")]
		public float secondaryAttackTime = 3.0f;
		public GradientColorHelper melee1Telegraph;
		public GradientColorHelper melee2Telegraph;

		[Header("Special Rage Attack")]
		public float rageStartTime = 0.7f;
		public float rageEndTime = 0.7f;
		public int launcerReloadOffset = 2;

		[Header("Feedback")]
		public CurveSet secondaryAttackVibration;
		public CurveSet secondaryAttackShake;
		public CurveSet specialAttackVibration;
		public CurveSet specialAttackShake;
		#endregion Inspector

		#region Overloads
		/// <summary>
		/// Windup plus stop time for the current upgrade state, matching the two fixed waits in
		/// _AttackRoutine; time spent holding fire is not included.
		/// </summary>
		public override float PrimaryAttackTime { get { return _GetPrimaryAttackTime(IsUpgraded ? (primaryAttackWindupUpgradedTime + primaryAttackStopUpgradedTime) : (primaryAttackWindupTime + primaryAttackStopTime)); } }
		public override float SecondaryAttackTime { get { return _GetSecondaryAttackTime(secondaryAttackTime); } }
		public bool GunFireStatus
		{
			get { return _gunFireStatus; }
			set
			{
				// Repeated assignments return early, so Event51 reaches the animator only when the
				// status actually changes.
				if (_gunFireStatus == value) return;
				_gunFireStatus = value; 
				_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event51, _gunFireStatus ? BoolEventData.c_True : BoolEventData.c_False);
			}
		}
		public override float AttackSpeed
		{
			get { return base.AttackSpeed; }
			set 
			{ 
				base.AttackSpeed = value;
				// Example: with attack speed 2 and weight 1.2, LerpUnclamped(1, 0.5, 1.2) = 0.4,
				// so the boss speed multiplier becomes 2.5.
				if (_avatar.IsLocalPlayer) BossController.instance.speedMultiplier = 1 / _GetDistanceReachTime(1);
			}
		}
		public override bool IsUpgraded
		{
			get { return base.IsUpgraded; }
			set 
			{
				// The melee speed buff is added once, on the first switch to upgraded, and
				// _meleeBuffApplied blocks it on later toggles. The flag is checked before
				// base.IsUpgraded changes.
				if (value && !base.IsUpgraded && !_meleeBuffApplied)
				{
					_meleeBuffApplied = true;
					AttackSpeed += _wepParam.meleeUpgradeSpeedBuff;
				}
				base.IsUpgraded = value;
			}
		}

		public override void Setup(Avatar avatar)
		{
			base.Setup(avatar);
			// The parameter set is looked up only when the weapon parameters carry a name;
			// otherwise _wepParam keeps its current value.
			if (!string.IsNullOrEmpty(parameters.name)) _wepParam = MatchMode.Parameters.GetBossWeapon(parameters.name) as BossWeaponParams_Warhog;
			_bAS = avatar.AvatarState as BossAvatarState;
			_GetHogGeo().AttackStateBehavior.OnAttackPhaseChanged += _OnAttackPhaseChanged;
			var obj = Instantiate(attackTrailPrefab);
			_attackTrail = obj.GetComponent<WeaponTrail>();
		}

		private void LateUpdate()
		{
			// Reapplied every frame while the effect plays, so the telegraph keeps the world
			// direction captured at its animator event, whatever the body rotates to afterwards.
			if (melee1Telegraph.IsPlaying) melee1Telegraph.transform.rotation = Quaternion.LookRotation(_targetAttackVector1, Vector3.up);
			if (melee2Telegraph.IsPlaying) melee2Telegraph.transform.rotation = Quaternion.LookRotation(_targetAttackVector2, Vector3.up);
		}

		public override void OnAnimatorEvent(string name)
		{
			base.OnAnimatorEvent(name);
			switch (name)
			{
				case "RotationLock":
					_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event53, null);
					break;
				case "RotationRelease":
					_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event54, null);
					break;
				case "Slash":
					// The trail plays only during the secondary attack and follows the melee
					// weapon root.
					if (_secondaryAttacking && _attackTrail)
					{
						_attackTrail.target = _GetHogGeo().meleeWeaponRoot;
						_attackTrail.Play();
					}
					break;
				case "GroundHit":
					if (secondaryAttackShake != null && GameCamera.instance) GameCamera.instance.Shake(secondaryAttackShake.GetCurve(CurveType.Shake));
					if (secondaryAttackVibration != null && _inputFeedback) _inputFeedback.PlayVibrationCurve(secondaryAttackVibration.GetCurve(CurveType.Vibration));
					break;
				case "MeleeTelegraph1":
					if (!_secondaryAttacking) return;
					// The direction is sampled once, when the event fires. A zero vector, with the
					// target at the boss position, falls back to forward because LookRotation
					// cannot use a zero direction.
					_targetAttackVector1 = _GetHogGeo().Target - transform.position;
					if (_targetAttackVector1 == Vector3.zero) _targetAttackVector1 = transform.forward;
					melee1Telegraph?.PlayFx();
					break;
				case "MeleeTelegraph2":
					if (!_secondaryAttacking) return;
					_targetAttackVector2 = _GetHogGeo().Target - transform.position;
					if (_targetAttackVector2 == Vector3.zero) _targetAttackVector2 = transform.forward;
					melee2Telegraph?.PlayFx();
					break;
			}
		}
		#endregion Overloads

		#region State Behavior
		/// <summary>
		/// Phase 0 releases the movement and rotation roots and phases 1–3 lock them; any other
		/// phase leaves them unchanged. Gun fire is forced off in every phase except 1, and Event52
		/// is true only in phase 2.
		/// </summary>
		private void _OnAttackPhaseChanged(int phase)
		{
			_localAttackPhase = phase;
			switch (phase)
			{
				case 0:
					if (_avatar.IsLocalPlayer)
					{
						MovementRoot = false;
						RotationRoot = false;
					}
					break;
				case 1:
				case 2:
				case 3:
					if (_avatar.IsLocalPlayer)
					{
						MovementRoot = true;
						RotationRoot = true;
					}
					break;
			}
			if (phase != 1) GunFireStatus = false;
			_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event52, phase == 2 ? BoolEventData.c_True : BoolEventData.c_False);
		}
		#endregion State Behavior
		public override void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			base.ItemEffectEventHandler(effectEvent, data);
			switch (effectEvent)
			{
				case BossWeaponEffect_Warhog.c_rocketLaunched: // Reload Rocket
					var intEventData = data as IntEventData;
					if (intEventData == null) return;
					// The master instance skips the launch here; every other instance replays it
					// on its own geometry.
					if (!_avatar.AvatarState.isMaster) _GetHogGeo().LaunchRocket(intEventData.value);
					_rageRocketsFired++;
					// Example: with 6 rockets, offset 2 and a salvo count of 10, launches from the
					// fifth onward reload the slot two ahead. Loaded starts at 6 in
					// _SpecialAttackRoutine, so 4 extra reloads happen.
					if (_rageRocketsFired > _GetHogGeo().GetRocketCount() - launcerReloadOffset && _rageRocketsLoaded < _wepParam.rageSalvoRocketCount)
					{
						_GetHogGeo().ReloadRocket(intEventData.value + launcerReloadOffset);
						_rageRocketsLoaded++;
					}
					break;
				case BossWeaponEffect_Warhog.c_gunFireStatus:
					// On instances that receive the status remotely, this starts the attack
					// routine, which then waits for GunFireStatus to turn false.
					if (!IsActionPlaying((int)WeaponAction.Attack)) PlayAction((int)WeaponAction.Attack);
					GunFireStatus = ((BoolEventData)data).value;
					break;
				case BossWeaponEffect_Warhog.c_cannonFire:
					_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event55, null);
					break;
			}
		}

		#region Attack Implementations
		public override void PlayAction(int actionId)
		{
			var action = (WeaponAction)actionId;
			// Unavailable actions are dropped before the base class sees them.
			if (!IsWeaponAvailable(action)) return;
			base.PlayAction(actionId);
			switch (action)
			{
				case BossWeapon.WeaponAction.SpecialAttack:
					// Colliders stay off for the whole special attack and are switched back on in
					// StopAction.
					if (_avatar.IsLocalPlayer) _avatar.AvatarState.ToggleColliders(false);
					break;
				case BossWeapon.WeaponAction.SpecialAttackPrimaryTrigger:
					_specialPrimaryTrigger = true;
					break;
			}
		}

		public override void StopAction(int actionId)
		{
			// Ignores actions that are not playing, so each stop command is sent only once per
			// action.
			if (!IsActionPlaying(actionId)) return;
			base.StopAction(actionId);
			switch ((WeaponAction)actionId)
			{
				case WeaponAction.Attack:
					_gunFireEventData.commandId = BossWeaponEffect_Warhog.c_gunFireStopReq;
					// The shared event data is reused, and only its commandId changes between
					// requests.
					_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _gunFireEventData);
					break;
				case WeaponAction.SecondaryAttack:
					_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event54, null);
					break;
				case WeaponAction.SpecialAttack:
					if (_avatar.IsLocalPlayer)
					{
						_avatar.AvatarState.ToggleColliders(true);
						_rageEventData.commandId = BossWeaponEffect_Warhog.c_rocketBarrageStopReq;
						_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _rageEventData);
					}
					break;
			}
		}

		protected override IEnumerator _AttackRoutine()
		{
			yield return null;
			_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event2, BoolEventData.c_True);
			yield return new WaitForSeconds(_GetPrimaryAttackTime(IsUpgraded ? primaryAttackWindupUpgradedTime : primaryAttackWindupTime));
			if (_avatar.IsLocalPlayer)
			{
				var bC = BossController.instance;
				if (!IsUpgraded)
				{
					if (bC.PrimaryAttack)
					{
						_gunFireEventData.commandId = BossWeaponEffect_Warhog.c_gunFireStartReq;
						_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _gunFireEventData);
						yield return new WaitUntil(() => !bC.PrimaryAttack || _bAS.Upgraded);
					}
				}
				else
				{
					// When upgraded, fire starts right after the windup, without checking the
					// button.
					_gunFireEventData.commandId = BossWeaponEffect_Warhog.c_gunFireStartReq;
					_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _gunFireEventData);
					yield return new WaitUntil(() => !bC.PrimaryAttack);
				}
				// The local instance always sends a stop request, even when no fire was started.
				_gunFireEventData.commandId = BossWeaponEffect_Warhog.c_gunFireStopReq;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _gunFireEventData);
			}
			else yield return new WaitUntil(() => !GunFireStatus);
			yield return new WaitForSeconds(_GetPrimaryAttackTime(IsUpgraded ? primaryAttackStopUpgradedTime : primaryAttackStopTime));
			StopAction((int)WeaponAction.Attack);
		}
		protected override IEnumerator _SecondaryAttackRoutine()
		{
			yield return null;
			_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event3, BoolEventData.c_True);
			float attackTime = _GetSecondaryAttackTime(secondaryAttackTime);
			yield return new WaitForSeconds(attackTime);
			StopAction((int)WeaponAction.SecondaryAttack);
		}
		protected override IEnumerator _SpecialAttackRoutine()
		{
			_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event4, BoolEventData.c_True);
			_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event5, BoolEventData.c_True);
			_specialPrimaryTrigger = false;
			if (_avatar.IsLocalPlayer)
			{
				TogglePrimaryTriggerListener(true);
			}
			// When the rage timer runs out, the local instance presses the trigger itself, so the
			// wait below ends without input.
			ToggleRageCounter(true, _wepParam.specialTimer, () =>
			{
				if (_avatar.IsLocalPlayer) BossController.instance.SpecialAttackPrimaryTrigger();
			});
			_rageRocketsLoaded = _GetHogGeo().GetRocketCount();
			_rageRocketsFired = 0;
			// Rockets reload one by one across the start time. For example, 0.7 s with 7 rockets
			// reloads one every 0.1 s, at most one per frame.
			float reloadTime = rageStartTime / _GetHogGeo().GetRocketCount();
			float rTime = 0;
			float time = 0;
			int rocketReloadIdx = 0;
			while (time < rageStartTime)
			{
				if (_specialPrimaryTrigger)
				{
					// An early trigger reloads every slot not yet reloaded at once and skips the
					// rest of the wind-up.
					for (int i = rocketReloadIdx; i < _GetHogGeo().GetRocketCount(); i++)
					{
						_GetHogGeo().ReloadRocket(i);
					}
					break;
				}
				time += Time.deltaTime;
				rTime += Time.deltaTime;
				if (rTime >= reloadTime)
				{
					rTime -= reloadTime;
					_GetHogGeo().ReloadRocket(rocketReloadIdx++);
				}
				yield return null;
			}
			while (!_specialPrimaryTrigger) yield return null;
			if (_avatar.IsLocalPlayer)
			{
				ToggleRageCounter(false);
				TogglePrimaryTriggerListener(false);
				if (_inputFeedback && specialAttackVibration != null) _inputFeedback.PlayVibrationCurve(specialAttackVibration.GetCurve(CurveType.Vibration));
				if (GameCamera.instance && specialAttackShake != null) GameCamera.instance.Shake(specialAttackShake.GetCurve(CurveType.Shake));
				// Rage points are consumed before the barrage request is sent.
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.ConsumeRagepoints, id, AvatarItem.EffectParamsEventData.c_Empty);
				_rageEventData.commandId = BossWeaponEffect_Warhog.c_rocketBarrageStartReq;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _rageEventData);
			}
			_avatar.TriggerAnimationEvent(TransformAnimator.AnimatorEvent.Event6, BoolEventData.c_True);
			// The barrage duration and the end time run back to back before the special attack
			// stops.
			yield return new WaitForSeconds(_wepParam.rageSalvoDuration);
			yield return new WaitForSeconds(rageEndTime);
			StopAction((int)WeaponAction.SpecialAttack); 
		}
		public override void Terminate()
		{
			base.Terminate();
			Stop();
			// The trail was instantiated separately in Setup, so it is destroyed here along with
			// the weapon.
			if (_attackTrail) Destroy(_attackTrail.gameObject);
		}
		#endregion Attack Implementations

		#region Helper
		private BossGeometry_Warhog _GetHogGeo()
		{
			// The geometry is looked up lazily and cached on first use.
			if (_hogGeo == null) _hogGeo = _avatar.Geometry as BossGeometry_Warhog;
			return _hogGeo;
		}
		protected float _GetDistanceReachTime(float attackTime)
		{
			return Mathf.LerpUnclamped(attackTime, attackTime / _attackSpeed, movementSpeedSlowWeight);
		}
		#endregion Helper

		#region Members
		private AvatarItem.EffectParamsEventData _gunFireEventData = new AvatarItem.EffectParamsEventData(1, 0);
		private AvatarItem.EffectParamsEventData _rageEventData = new AvatarItem.EffectParamsEventData(0, 0);
		private HeroAttackStateBehavior _oldBeh;
		private BossWeaponParams_Warhog _wepParam;
		private BossGeometry_Warhog _hogGeo;
		private BossAvatarState _bAS;
		private WeaponTrail _attackTrail;
		private bool _gunFireStatus = false;
		private bool _meleeBuffApplied = false;
		private int _localAttackPhase = 0;
		private int _rageRocketsLoaded = 0;
		private int _rageRocketsFired = 0;
		private Vector3 _targetAttackVector1;
		private Vector3 _targetAttackVector2;
		#endregion Members
	}
}
