/*
 * Drives a hero's weapon actions: light and heavy attacks, three rage attack levels and combo
 * resets. Each action is kept as a flag plus a coroutine that ends the weapon after a timed delay.
 * PlayAction first stops any running attack, then starts the requested one. StopAction clears the
 * flags, coroutines and roots and sends the matching animation-off event, and Stop runs it for all
 * five actions. Animator events toggle movement, rotation and evade roots, which on the local
 * player are counted into HeroController flags, so every set needs a matching release. Setup must
 * run first, because it binds the avatar, geometry, controller and input feedback that the other
 * members use.
 */
using UnityEngine;
using System.Collections;

namespace TalviNix
{
	public abstract class HeroWeapon : AvatarWeapon
	{
		/// <summary>
		/// Setup uses this to pick WeaponGeometry: LeftHandSlot takes the left slot, RightHandSlot
		/// and BothHandSlots take the right slot, and None leaves it unassigned.
		/// </summary>
		public enum WeaponSlot
		{
			None,
			RightHandSlot,
			LeftHandSlot,
			BothHandSlots
		}
		/// <summary>
		/// Values are cast to and from the int ids of PlayAction, IsActionPlaying and StopAction,
		/// so their order fixes the ids: Attack is 0 and DodgeAttack is 7. DodgeAttack has no case
		/// in this class.
		/// </summary>
		public enum WeaponAction
		{
			Attack,
			AttackReset,           // Amok
			RageAttack_1,               // Rage 1 Attack
			RageAttack_2,               // Rage 2 Attack
			RageAttack_3,               // Rage 3 Attack
			HeavyAttack,
			HeavyAttackReset,      // Heavy Amok
			DodgeAttack,
		}

		/// <summary>
		/// Action ids past WeaponAction's.
		/// </summary>
		public static class Action
		{
			/// <summary>
			/// Trigger is 8, one past DodgeAttack (7), so it never collides with a WeaponAction id;
			/// IsActionPlaying reports false for it.
			/// </summary>
			public const int Trigger = 8;
		}

		/// <summary>
		/// When rage level 3 starts, a value other than None is sent as the command id of a
		/// SpecialAction item event, so its numeric value (MassResurrection 1, Berserker 2) is what
		/// gets sent.
		/// </summary>
		public enum SpecialActionType
		{
			None,
			MassResurrection,
			Berserker
		}

		private HeroRageLevel _currentRageLevel;
		[Header("Weapon Settings")]
		public WeaponSlot location;
		public SpecialActionType specialAction;

		/// <summary>
		/// Seconds, scaled by AttackSpeed, that a light or heavy attack stays active before its
		/// routine calls Stop; for example 0.2 × 1.5 gives 0.3 s.
		/// </summary>
		[Header("Attack")]
		public float comboResetDelay = 0.2f;

		/// <summary>
		/// HDR colour passed with the ToggleWeaponFlash event whenever the flash turns on, both
		/// locally and when mirrored on remote avatars.
		/// </summary>
		[Header("Heavy Attack")]
		[ColorUsage(true, true, 0.0f, 4f, 0.125f, 3f)]
		public Color heavyAttackChargedColor = new Color(2f, 0.3f, 0, 0.5f);

		/// <summary>
		/// Scaled seconds a rage attack of any level runs before its routine stops the whole
		/// weapon.
		/// </summary>
		[Header("Rage Attack")]
		public float specialAttackTotalTime = 2f;

		/// <summary>
		/// Played through InputFeedback on the local player only; attackHitVibration plays on
		/// either hit effect event.
		/// </summary>
		[Header("Feedback")]
		public CurveSet attackHitVibration;
		public CurveSet rageAttackVibration;

		protected HeroGeometry _heroGeo;
        private Transform _weaponGeometry;
		private Transform _otherWeaponGeometry;
		/// <summary>
		/// These flags are the state that IsActionPlaying, IsPlaying and GetActiveDamage read; a
		/// single _rageAttack flag serves all three rage levels, and _rageAttackLevel tells them
		/// apart.
		/// </summary>
		protected bool _attack;
		protected bool _heavyAttack;
		protected bool _rageAttack;
		protected HeroRageLevel _rageAttackLevel;
		/// <summary>
		/// Written only by _OnAttackPhaseChanged, which Setup subscribes when the geometry has an
		/// AttackStateBehavior.
		/// </summary>
		protected int _localAttackPhase;
		/// <summary>
		/// Light and heavy attacks share this handle; PlayAction stops both before starting either,
		/// so only one routine is ever stored here.
		/// </summary>
		protected Coroutine _attackRoutine;
		protected Coroutine _rageAttackRoutine;
		protected Coroutine _resetRoutine;
		protected HeroController _controller;
        protected InputFeedback _inputFeedback;
        protected HeroParameters _heroParams;

		/// <summary>
		/// Reused event payloads whose commandId is overwritten before each send instead of
		/// allocating a new one.
		/// </summary>
		protected AvatarItem.EffectParamsEventData _specialActionData = new AvatarItem.EffectParamsEventData(0, 0);
		protected AvatarItem.EffectParamsEventData _weaponFlashData = new AvatarItem.EffectParamsEventData(0, 0);

		protected bool _weaponFlash;
		protected bool _movementRoot;
		protected bool _rotRoot;
		protected bool _evadeRoot;

		public HeroRageLevel CurrentRageLevel { get { return _currentRageLevel; } protected set { if (_currentRageLevel == value) return; _currentRageLevel = value; } }
		public Transform WeaponGeometry { get { return _weaponGeometry; } set { _weaponGeometry = value; } }
		/// <summary>
		/// Resolved on first read and cached afterwards. A left-hand weapon gets the right slot,
		/// and any other location, including BothHandSlots and None, gets the left slot. It reads
		/// _avatar, so it requires Setup to have run.
		/// </summary>
		public Transform OtherWeaponGeometry { get { if (_otherWeaponGeometry == null) { _otherWeaponGeometry = location == WeaponSlot.LeftHandSlot ? (_avatar.Geometry as HeroGeometry).rightWeaponSlot : (_avatar.Geometry as HeroGeometry).leftWeaponSlot; } return _otherWeaponGeometry; } }

		/// <summary>
		/// Repeated writes are ignored. true sends ToggleWeaponFlash with the charged colour and
		/// slot, while false sends it with null data. On remote avatars it also raises an
		/// EffectCommandParams item event with command 100 for on and 101 for off.
		/// </summary>
		public virtual bool WeaponFlash
		{
			get { return _weaponFlash; }
			set
			{
				if (value == _weaponFlash)
					return;

				_weaponFlash = value;
				if (value)
				{
					_avatar.Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.ToggleWeaponFlash, HeroGeometry.WeaponFlashEventData.Create(this.heavyAttackChargedColor, this.location));
				}
				else
					_avatar.Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.ToggleWeaponFlash, null);

				if(!_avatar.IsLocalPlayer)
				{
					_weaponFlashData.commandId = value ? (ushort)100 : (ushort)101;
					_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _weaponFlashData);
				}
			}
		}

		/// <summary>
		/// The controller keeps a counter, not a boolean. The same-value guard makes each true add
		/// exactly one to MovementDisablingFlags and each false remove one, so several sources can
		/// root movement at the same time. Remote avatars return early because _controller is only
		/// set for the local player.
		/// </summary>
		public virtual bool MovementRoot
		{
			get { return _movementRoot; }
			protected set
			{
				if (_movementRoot == value)
					return;

				_movementRoot = value;

				if (!_avatar.IsLocalPlayer)
					return;
				
				if (value)
					this._controller.MovementDisablingFlags += 1;
				else
					this._controller.MovementDisablingFlags -= 1;
			}
		}

		/// <summary>
		/// Same counting scheme as MovementRoot, applied to RotationDisablingFlags.
		/// </summary>
		public virtual bool RotationRoot
		{
			get { return _rotRoot; }
			protected set
			{
				if (_rotRoot == value)
					return;

				_rotRoot = value;

				if(!_avatar.IsLocalPlayer)
					return;

				if (_avatar.IsLocalPlayer)
				{
					if (value)
						this._controller.RotationDisablingFlags += 1;
					else
						this._controller.RotationDisablingFlags -= 1;
				}
			}
		}

		/// <summary>
		/// Same counting scheme as MovementRoot, applied to EvadeDisablingFlags; unlike the other
		/// roots it has a public setter.
		/// </summary>
		public virtual bool EvadeRoot
		{
			get { return _evadeRoot; }
			set
			{
				if (value == _evadeRoot)
					return;

				_evadeRoot = value;

				if (!_avatar.IsLocalPlayer)
					return;

				if (value)
					this._controller.EvadeDisablingFlags += 1;
				else
					this._controller.EvadeDisablingFlags -= 1;
			}
		}

		/// <summary>
		/// After storing the value, it forwards the value read back through the getter to the
		/// geometry as an AttackSpeed animation event.
		/// </summary>
		public override float AttackSpeed
		{
			get { return base.AttackSpeed; }
			set
			{
				base.AttackSpeed = value;

				_avatar.Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.AttackSpeed, new FloatEventData(this.AttackSpeed));
			}
		}

		#region Animation Behaviour

		/// <summary>
		/// A root event is honoured only while IsPlaying is true. Once the weapon has stopped,
		/// StopAction no longer runs its releases, so a late event cannot leave a root counted on
		/// the controller. Unknown event names fall through the switch.
		/// </summary>
		public override void OnAnimatorEvent(string name)
		{
			base.OnAnimatorEvent(name);

			switch (name)
			{
				case "EvadeRootRelease":    //remove evade root at the beginning of the anim                
					if (this.IsPlaying())
					{
						this.EvadeRoot = false;
					}
					break;
				case "RotationRootRelease":    //remove root at the beginning of the anim                
					if (this.IsPlaying())
					{
						this.RotationRoot = false;
					}
					break;
				case "RotationRoot":    //set root at the beginning of the anim                
					if (this.IsPlaying())
					{
						this.RotationRoot = true;
					}
					break;
				case "EvadeRoot":    //set evade root at the beginning of the anim                
					if (this.IsPlaying())
					{
						this.EvadeRoot = true;
					}
					break;
				case "MovementRootRelease":    //remove root at the beginning of the anim
					if (this.IsPlaying())
					{
						this.MovementRoot = false;
					}
					break;
				case "MovementRoot":    //apply root at the beginning of the anim
					if (this.IsPlaying())
					{
						this.MovementRoot = true;
					}
					break;
			}
		}

		#endregion

		public override void PlayAction(int actionId)
		{
			base.PlayAction(actionId);

			// Without parameters the action is dropped on this call: the code logs, fetches the
			// parameters and returns before any switch case runs.
			if (_parameters == null)
			{
				Debug.LogErrorFormat("The parameter configuration for the weapon {0} is not initialized!", name);
				_parameters = MatchMode.Parameters.GetHeroWeapon(parameters.name);
				return;
			}

			WeaponAction action = (WeaponAction)actionId;

			// While rage level 1 or 2 is active, every request is ignored, including another rage
			// request; rage level 3 is not checked here.
			if (IsActionPlaying((int)WeaponAction.RageAttack_1) || IsActionPlaying((int)WeaponAction.RageAttack_2))
				return;

			switch (action)
			{
				case WeaponAction.Attack:
					{
						// Restarting an attack stops the running one (light or heavy) first, so its
						// roots and timer reset and one routine owns _attackRoutine.
						StopAction((int)WeaponAction.Attack);
						StopAction((int)WeaponAction.HeavyAttack);

						_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.PrimaryAttack, BoolEventData.c_True);

						// StartCoroutine runs the routine only up to its first wait, so the flag
						// is set before the routine can call Stop.
						_attackRoutine = StartCoroutine(_AttackRoutine());
						_attack = true;
					}
					break;
                case WeaponAction.HeavyAttack:
					{
						StopAction((int)WeaponAction.Attack);
						StopAction((int)WeaponAction.HeavyAttack);

						_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.HeavyAttack, BoolEventData.c_True);

						_attackRoutine = StartCoroutine(_HeavyAttackRoutine());
						_heavyAttack = true;
					}
					break;
				case WeaponAction.RageAttack_1:
                    ActivateRage1();
					break;
				case WeaponAction.RageAttack_2:
                    ActivateRage2();
					break;
				case WeaponAction.RageAttack_3:
					{
                        ActivateRage3();
					}
					break;
				// Both reset actions only affect the local player, and they send ComboLevel 0 only
				// when the combo level is not already 0.
				case WeaponAction.AttackReset:
				case WeaponAction.HeavyAttackReset:
					if (_avatar.IsLocalPlayer
						&& _heroGeo.ComboLevel != 0)
					{
						_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(0));
					}
					break;
			}
		}

        /// <summary>
        /// Stops any light or heavy attack, marks rage level 1 as running and starts the timer that
        /// later calls Stop.
        /// </summary>
        private void ActivateRage1()
        {
            StopAction((int)WeaponAction.Attack);
            StopAction((int)WeaponAction.HeavyAttack);

            _rageAttack = true;
            _rageAttackLevel = HeroRageLevel.Level1;
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.RageLevel1, BoolEventData.c_True);

            _rageAttackRoutine = StartCoroutine(_RageAttackRoutine(_rageAttackLevel));
        }

        /// <summary>
        /// Same steps as ActivateRage1, but for level 2 and its RageLevel2 animation event.
        /// </summary>
        private void ActivateRage2()
        {
            StopAction((int)WeaponAction.Attack);
            StopAction((int)WeaponAction.HeavyAttack);

            _rageAttack = true;
            _rageAttackLevel = HeroRageLevel.Level2;
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.RageLevel2, BoolEventData.c_True);

            _rageAttackRoutine = StartCoroutine(_RageAttackRoutine(_rageAttackLevel));
        }

        /// <summary>
        /// Unlike levels 1 and 2, this does not stop a running attack. It does stop the previous
        /// rage timer before starting a new one, so only the new timer ends the weapon.
        /// </summary>
        private void ActivateRage3()
        {
            _rageAttack = true;
            _rageAttackLevel = HeroRageLevel.Level3;
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.RageLevel3, BoolEventData.c_True);
            if (specialAction != SpecialActionType.None)
            {
                _specialActionData.commandId = (ushort)specialAction;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.SpecialAction, id, _specialActionData);
            }
            if (_rageAttackRoutine != null)
            {
                StopCoroutine(_rageAttackRoutine);
            }
            _rageAttackRoutine = StartCoroutine(_RageAttackRoutine(_rageAttackLevel));
        }

        /// <summary>
        /// Remote avatars mirror the weapon flash from the weaponFlashResponse effect; data must
        /// then be BoolEventData, whose value selects on or off. The local player instead plays the
        /// hit vibration on either hit event, but only when it has InputFeedback and a curve set.
        /// </summary>
        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			base.ItemEffectEventHandler(effectEvent, data);

			if (!_avatar.IsLocalPlayer)
			{
				switch (effectEvent)
				{
					case HeroWeaponEffect.c_weaponFlashResponse:
						if (((BoolEventData)data).value)
						{
							_avatar.Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.ToggleWeaponFlash, HeroGeometry.WeaponFlashEventData.Create(this.heavyAttackChargedColor, this.location));
						}
						else
							_avatar.Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.ToggleWeaponFlash, null);

						break;
				}
			}
            else
            {
                switch (effectEvent)
                {
                    case AvatarWeaponEffect.c_ItemEffectEvent_Hit:
                    case AvatarWeaponEffect.c_ItemEffectEvent_HitAlt:
                        if (_inputFeedback && attackHitVibration != null)
                        {
                            _inputFeedback.PlayVibrationCurve(attackHitVibration.GetCurve(CurveType.Vibration));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// StopAction returns early for actions that are not running, so this only tears down what
        /// is active.
        /// </summary>
        public override void Stop()
		{
			base.Stop();

			StopAction((int)WeaponAction.Attack);
            StopAction((int)WeaponAction.HeavyAttack);
            StopAction((int)WeaponAction.RageAttack_1);
            StopAction((int)WeaponAction.RageAttack_3);
            StopAction((int)WeaponAction.RageAttack_2);
        }

		/// <summary>
		/// Rage ids need both the rage flag and the matching level. Reset ids, DodgeAttack, Trigger
		/// and unknown ids report false.
		/// </summary>
		public override bool IsActionPlaying(int actionId)
		{
			switch ((WeaponAction)actionId)
			{
                case WeaponAction.Attack:
                    return _attack;
                case WeaponAction.HeavyAttack:
                    return _heavyAttack;
                case WeaponAction.RageAttack_1:
					return _rageAttack && _rageAttackLevel == HeroRageLevel.Level1;
				case WeaponAction.RageAttack_2:
					return _rageAttack && _rageAttackLevel == HeroRageLevel.Level2;
				case WeaponAction.RageAttack_3:
					return _rageAttack && _rageAttackLevel == HeroRageLevel.Level3;

			}

			return false;
		}

		/// <summary>
		/// Checks in priority order: light attack, then heavy, then rage. For example, if _attack
		/// and _rageAttack are both set, the result is PrimaryAttack.
		/// </summary>
		public override bool GetActiveDamage(out DamageType dmgType)
		{
			if (_attack)
			{
				dmgType = DamageType.PrimaryAttack;
				return true;
			}
			if(_heavyAttack)
			{
				dmgType = DamageType.SecondaryAttack;
				return true;
			}
			else if(_rageAttack)
			{
				dmgType = DamageType.RageAttack;
				return true;
			}

			dmgType = DamageType.Unknown;
			return false;
		}

        /// <summary>
        /// The early return means base.StopAction and the releases run once per active action.
        /// Because the root setters skip same-value writes, releasing a root that was never set
        /// leaves the controller counters unchanged.
        /// </summary>
        public override void StopAction(int actionId)
        {
            if (!IsActionPlaying(actionId))
                return;

            base.StopAction(actionId);

            switch ((WeaponAction)actionId)
            {
				// Light and heavy attacks share one routine field, so stopping either clears both
				// flags, both coroutines and the PrimaryAttack animation state.
				case WeaponAction.Attack:
				case WeaponAction.HeavyAttack:
					MovementRoot = false;
					WeaponFlash = false;
					RotationRoot = false;
					EvadeRoot = false;

					_attack = false;
					_heavyAttack = false;

					if (_attackRoutine != null)
						StopCoroutine(_attackRoutine);

					if (_resetRoutine != null)
						StopCoroutine(_resetRoutine);
					
					_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.PrimaryAttack, BoolEventData.c_False);
					break;
                // Each rage level stops the shared rage timer, turns off its own animation event
                // and resets the level to None; unlike the attack case, WeaponFlash is left as it
                // is.
                case WeaponAction.RageAttack_1:
                    if (_rageAttackRoutine != null)
                        StopCoroutine(_rageAttackRoutine);

                    _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.RageLevel1, BoolEventData.c_False);

                    MovementRoot = false;
                    RotationRoot = false;
                    EvadeRoot = false;
                    _rageAttack = false;
                    _rageAttackLevel = HeroRageLevel.None;
                    break;
                case WeaponAction.RageAttack_2:
                    if (_rageAttackRoutine != null)
                        StopCoroutine(_rageAttackRoutine);

                    _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.RageLevel2, BoolEventData.c_False);

                    MovementRoot = false;
                    RotationRoot = false;
                    EvadeRoot = false;
                    _rageAttack = false;
                    _rageAttackLevel = HeroRageLevel.None;
                    break;
                case WeaponAction.RageAttack_3:
					if (_rageAttackRoutine != null)
						StopCoroutine(_rageAttackRoutine);

					_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.RageLevel3, BoolEventData.c_False);

					MovementRoot = false;
					RotationRoot = false;
					EvadeRoot = false;
					_rageAttack = false;
					_rageAttackLevel = HeroRageLevel.None;
					break;
			}
		}

		/// <summary>
		/// An action that is already playing cannot interrupt, even when the base would allow it.
		/// </summary>
		public override bool CanBeInterruptedBy(int actionId)
		{
			return base.CanBeInterruptedBy(actionId) && !IsActionPlaying(actionId);
		}

		public override bool IsPlaying()
		{
			return IsActionPlaying((int)WeaponAction.Attack) ||
				   IsActionPlaying((int)WeaponAction.HeavyAttack) ||
				   IsActionPlaying((int)WeaponAction.RageAttack_1) ||
				   IsActionPlaying((int)WeaponAction.RageAttack_3) ||
				   IsActionPlaying((int)WeaponAction.RageAttack_2);

		}

		/// <summary>
		/// The avatar, parameters, geometry and slot are set before base.Setup. The controller and
		/// InputFeedback are fetched only for the local player, so remote instances keep them null,
		/// and the root setters and vibration branch avoid them there.
		/// </summary>
		public override void Setup(Avatar avatar)
		{
			avatar.Weapon = this;
			_avatar = avatar;
			_heroParams = avatar.PlayerCharacter.Parameters as HeroParameters;

			_heroGeo = _avatar.Geometry as HeroGeometry;
			CurrentRageLevel = HeroRageLevel.None;

			switch (location)
			{
				case WeaponSlot.LeftHandSlot:
					_weaponGeometry = _heroGeo.leftWeaponSlot;
					break;
				case WeaponSlot.RightHandSlot:
				case WeaponSlot.BothHandSlots:
					_weaponGeometry = _heroGeo.rightWeaponSlot;
					break;
			}
            
			base.Setup(avatar);

			if(_avatar.IsLocalPlayer)
			{
				_controller = HeroController.Get(_avatar.PlayerCharacter);
                _inputFeedback = _controller.GetComponent<InputFeedback>();
            }

			if (_heroGeo.AttackStateBehavior)
			{
				_heroGeo.AttackStateBehavior.OnAttackPhaseChanged += _OnAttackPhaseChanged;
			}
		}

		protected virtual void _OnAttackPhaseChanged(int phase)
		{
			_localAttackPhase = phase;
		}

		/// <summary>
		/// Waits comboResetDelay in unscaled time, then reads PrimaryAttack from _controller, which
		/// exists only on the local player.
		/// </summary>
		protected virtual IEnumerator _ResetRoutine()
		{
			yield return new WaitForSecondsRealtime(comboResetDelay);

			if (_controller.PrimaryAttack)
			{

			}
		}

		/// <summary>
		/// Uses scaled time and ends every action through Stop; for example, a delay of 0.2 at
		/// speed 2 waits 0.4 s.
		/// </summary>
		protected virtual IEnumerator _AttackRoutine()
		{
			yield return new WaitForSeconds(comboResetDelay * AttackSpeed);

			Stop();
		}

		protected virtual IEnumerator _HeavyAttackRoutine()
		{
			yield return new WaitForSeconds(comboResetDelay * AttackSpeed);

			Stop();
		}

		/// <summary>
		/// Waits specialAttackTotalTime scaled seconds, then stops every action through Stop.
		/// </summary>
		protected virtual IEnumerator _RageAttackRoutine(HeroRageLevel rageLevel)
		{
			yield return new WaitForSeconds(specialAttackTotalTime);

			Stop();
		}
	}
}
