/*
 * Base boss weapon that turns action ids into attack state. PlayAction checks availability, sets a
 * playing flag and starts a coroutine, and StopAction stops that coroutine, clears the flag and
 * switches animation parameters off. The flags drive IsActionPlaying, which CanBeInterruptedBy,
 * IsWeaponAvailable and the rage resync all consult. In this class each attack routine raises its
 * animation flag, waits one frame and stops itself. Movement and rotation roots and attack speed
 * forward their changes to the local BossController or the animator, and on the master the special
 * attack sends a modifier-block item event while it runs.
 */
using UnityEngine;
using System.Collections;

namespace TalviNix
{
    /// <summary>
    /// Weapon for boss characters
    /// </summary>
    public class BossWeapon : AvatarWeapon
    {
        /// <summary>
        /// These values double as the int action ids passed to PlayAction, StopAction and
        /// IsActionPlaying.
        /// </summary>
        public enum WeaponAction
        {
            Attack,
            SecondaryAttack,
            SpecialAttack,
            SpecialAttackPrimaryTrigger,
            SpecialAttackSecondaryTrigger
        }
		
        /// <summary>
        /// Weights in the unclamped lerp of _GetPrimaryAttackTime and _GetSecondaryAttackTime: 0
        /// ignores attack speed, 1 divides the time fully by it, and values above 1 overshoot.
        /// </summary>
        [Header("Weapon Speed Ratios")]
        public float primaryAttackSpeedWeight = 0.2f;
        public float secondaryAttackSpeedWeight = 1.2f;

        protected bool _movementRoot;
        protected bool _rotRoot;
        private bool _isUpgraded;

        protected bool _attacking, _secondaryAttacking, _specialAttacking;
        protected bool _specialPrimaryTrigger, _specialSecondaryTrigger;

        /// <summary>
        /// Handles kept so StopAction and ToggleRageCounter can stop the matching coroutine; a
        /// second start overwrites the handle of the first.
        /// </summary>
        protected Coroutine _attackRoutine, _secondaryAttackRoutine, _specialAttackRoutine, _rageCounterRoutine;
        protected InputFeedback _inputFeedback;

        private Coroutine _rageResyncRoutine;
        
        /// <summary>
        /// Reused event payloads, overwritten before each send instead of being allocated per call.
        /// </summary>
        private FloatEventData _animSpeedEvData = new FloatEventData(0f);
        private AvatarItem.EffectParamsEventData _upgradeEventData = new AvatarItem.EffectParamsEventData(1, 0);

        protected Vector3 _targetPos;
        public virtual bool MovementRoot
        {
            get
            {
                return _movementRoot;
            }
            protected set
            {
                // Returning on an unchanged value keeps the shared MovementDisablers count
                // balanced: each true adds one, and only the matching false removes it.
                if (_movementRoot == value)
                {
                    return;
                }
                _movementRoot = value;
                // Remote copies still track the flag but leave the local controller's counter
                // alone.
                if (!_avatar.IsLocalPlayer)
                {
                    return;
                }
                if (value)
                {
                    BossController.instance.MovementDisablers++;
                }
                else
                {
                    BossController.instance.MovementDisablers--;
                }
            }
        }
        
        public virtual bool RotationRoot
        {
            get
            {
                return _rotRoot;
            }
            protected set
            {
                // Same guard as MovementRoot, so RotationDisablers rises and falls once per real
                // change.
                if (_rotRoot == value)
                {
                    return;
                }
                _rotRoot = value;

                if (!_avatar.IsLocalPlayer)
                {
                    return;
                }

                if (_avatar.IsLocalPlayer)
                {
                    if (value)
                    {
                        BossController.instance.RotationDisablers++;
                    }
                    else
                    {
                        BossController.instance.RotationDisablers--;
                    }
                }
            }
        }

        

        public virtual float PrimaryAttackTime
        {
            get { return 1f;}
        }

        public virtual float SecondaryAttackTime
        {
            get { return 1f; }
        }
        
        public override float AttackSpeed
        {
            get
            {
                return base.AttackSpeed;
            }
            set
            {
                base.AttackSpeed = value;
                // Each clip speed is the inverse of its scaled one-second time. With AttackSpeed
                // 2, primary gives lerp(1, 0.5, 0.2) = 0.9 and a speed of about 1.11, while
                // secondary gives lerp(1, 0.5, 1.2) = 0.4 and a speed of 2.5.
                _animSpeedEvData.value = 1f / _GetPrimaryAttackTime(1f);
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.PrimaryAttackSpeed, _animSpeedEvData);
                _animSpeedEvData.value = 1f / _GetSecondaryAttackTime(1f);
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SecondaryAttackSpeed, _animSpeedEvData);
            }
        }

        public virtual bool IsUpgraded
        {
            get
            {
                return _isUpgraded;
            }
            set
            {
                _isUpgraded = value;
            }
        }

        public virtual bool CanUseSpecialAttack
        {
            get
            {
                // The special attack is allowed only while the owner's state reports raging.
                return _avatar.AvatarState.IsRaging;
            }
        }
        
        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            // Registers itself as the avatar's weapon, so code reaching the weapon through the
            // avatar finds this instance.
            _avatar.Weapon = this;

            if (_avatar.IsLocalPlayer)
            {
                // Only the local player needs the controller's input feedback component.
                _inputFeedback = BossController.instance.GetComponent<InputFeedback>();
            }
        }

        public override void ResourceChangedHandler(AvatarState.Resource resource, float previous, float current, float max)
        {
            base.ResourceChangedHandler(resource, previous, current, max);
        }
        
        /// <summary>
        /// Decides whether the requested action may start over the current ones. Attack is refused
        /// while anything plays. Secondary is refused during a special or another secondary, but
        /// cuts in over a primary. Special is refused while it is already running or, inside a
        /// match, without rage; otherwise it cuts in over either attack. Any other id returns true.
        /// </summary>
        public override bool CanBeInterruptedBy(int actionId)
        {
            switch ((WeaponAction) actionId)
            {
                case WeaponAction.Attack:
                    if (IsPlaying()) return false;
                    break;
                case WeaponAction.SecondaryAttack:
                    if (IsActionPlaying((int) WeaponAction.SpecialAttack) || IsActionPlaying((int)WeaponAction.SecondaryAttack)) return false;
                    if (IsActionPlaying((int) WeaponAction.Attack))
                    {
                        return true;
                    }
                    break;
                    
                case WeaponAction.SpecialAttack:
                    if (IsActionPlaying((int) WeaponAction.SpecialAttack) ||
                        GameManagers.Match != null && !CanUseSpecialAttack)
                    {
                        return false;
                    }
                    
                    if (IsActionPlaying((int) WeaponAction.SecondaryAttack))
                    {
                        return true;
                    }
                    if (IsActionPlaying((int) WeaponAction.Attack))
                    {
                        return true;
                    }
                    break;
            }
            return true;
        }

        public override void PlayAction(int actionId)
        {
            base.PlayAction(actionId);
           
            WeaponAction wepAction = (WeaponAction) actionId;
            // base.PlayAction has already run even when availability fails and nothing starts
            // here.
            if (!IsWeaponAvailable(wepAction))
            {
                return;
            }
            switch (wepAction)
            {
                case WeaponAction.Attack:
                {
                    _attacking = true;

                    _attackRoutine = StartCoroutine(_AttackRoutine());
                    break;
                }

                case WeaponAction.SecondaryAttack:
                {
                    _secondaryAttacking = true;

                    _secondaryAttackRoutine = StartCoroutine(_SecondaryAttackRoutine());
                    break;
                }

                case WeaponAction.SpecialAttack:
                {
                    // The rage animation, sound and announcer event fire on every peer, while the
                    // BlockModifiers item event is sent only by the master, with ids[0] set to 1
                    // here and to 0 in StopAction.
                    _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Rage, BoolEventData.c_True);
                    SoundManager.Play(SoundManager.AnnouncerEvent.BossRage);
                    GameManagers.Events.Trigger("AnnEvents", new IntEventData((int) GameEventsAnnouncer.AnnouncerEvent.BossRage));
                    
                    if (_avatar.AvatarState.isMaster)
                    {
                        _upgradeEventData.ids[0] = 1;
                        _avatar.TriggerItemEvent((int) AvatarItem.ItemEvent.BlockModifiers, this.id, _upgradeEventData);
                    }

                    _specialAttacking = true;
                    _specialAttackRoutine = StartCoroutine(_SpecialAttackRoutine());
                    break;
                }
            }
        }
        
        public override void Stop()
        {
            // Stops all three attack kinds; StopAction returns early for any that is not playing,
            // so idle ones cost only the base call.
            base.Stop();
            StopAction((int)WeaponAction.Attack);
            StopAction((int)WeaponAction.SecondaryAttack);
            StopAction((int)WeaponAction.SpecialAttack);
        }
        
        public override void StopAction(int actionId)
        {
            base.StopAction(actionId);

            // Only a playing action is torn down, which keeps the animation and modifier events
            // from being sent twice, for example by Stop after a routine has already ended itself.
            if (!IsActionPlaying(actionId))
            {
                return;
            }
            
            // Trigger ids have no case, so beyond base.StopAction nothing happens for them.
            switch ((WeaponAction) actionId)
            {
                case WeaponAction.Attack:
                {
                    if(_attackRoutine != null) StopCoroutine(_attackRoutine);

                    _attacking = false;
                    _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Attack, BoolEventData.c_False);
                    break;
                }

                case WeaponAction.SecondaryAttack:
                {
                    if(_secondaryAttackRoutine != null) StopCoroutine(_secondaryAttackRoutine); 
                    
                    _secondaryAttacking = false;
                    _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SecondaryAttack, 
                        BoolEventData.c_False);
                    break;
                }

                case WeaponAction.SpecialAttack:
                {
                    if(_specialAttackRoutine != null) StopCoroutine(_specialAttackRoutine);
                    
                    // The master resends the BlockModifiers event from PlayAction, now with ids[0]
                    // = 0.
                    if (_avatar.AvatarState.isMaster)
                    {
                        _upgradeEventData.ids[0] = 0;
                        _avatar.TriggerItemEvent((int) AvatarItem.ItemEvent.BlockModifiers, this.id, _upgradeEventData);
                    }

                    _specialAttacking = false;
                    if (_avatar.IsLocalPlayer)
                    {
                        TogglePrimaryTriggerListener(false);
                    }
                    _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackTrigger, BoolEventData.c_False);
                    _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttack, BoolEventData.c_False);
                    _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_False);
                    // The rage animation stays on if the owner is still raging after the special
                    // attack ends.
                    if (!_avatar.AvatarState.IsRaging)
                    {
                        _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Rage, BoolEventData.c_False);
                    }
                    break;
                }
            }
        }

        public override void Target(Vector3 pos)
        {
            base.Target(pos);
            
            _targetPos = pos;
        }

        public Vector3 GetTarget()
        {
            return _targetPos;
        }

        /// <summary>
        /// Only the local player's controller listens for the special attack triggers; on remote
        /// copies this does nothing.
        /// </summary>
        protected void TogglePrimaryTriggerListener(bool toggle)
        {
            if (_avatar.IsLocalPlayer)
            {
                BossController.instance.ToggleSpecialAttackPrimaryTrigger(toggle);
            }
        }
        
        protected void ToggleSecondaryTriggerListener(bool toggle)
        {
            if (_avatar.IsLocalPlayer)
            {
                BossController.instance.ToggleSpecialAttackSecondaryTrigger(toggle);
            }
        }
        
        public override bool IsPlaying()
        {
            return IsActionPlaying((int) WeaponAction.Attack) || 
                   IsActionPlaying((int) WeaponAction.SecondaryAttack) ||
                   IsActionPlaying((int) WeaponAction.SpecialAttack);
        }

        /// <summary>
        /// Maps each action id to its flag; ids outside the enum return false.
        /// </summary>
        public override bool IsActionPlaying(int actionId)
        {
            switch ((WeaponAction) actionId)
            {
                case WeaponAction.Attack:
                    return _attacking;

                case WeaponAction.SecondaryAttack:
                    return _secondaryAttacking;

                case WeaponAction.SpecialAttack:
                    return _specialAttacking;
                
                case WeaponAction.SpecialAttackPrimaryTrigger:
                    return _specialPrimaryTrigger;
                
                case WeaponAction.SpecialAttackSecondaryTrigger:
                    return _specialSecondaryTrigger;
            }
            return false;
        }
        
        /// <summary>
        /// Trigger actions are allowed only during a special attack. For the local player, any
        /// running action blocks a new one, and the special needs rage inside a match. For a remote
        /// avatar, everything running is stopped first and the incoming action is always accepted,
        /// so remote state follows what is received.
        /// </summary>
        protected virtual bool IsWeaponAvailable(WeaponAction forAction)
        {
            if(forAction == WeaponAction.SpecialAttackPrimaryTrigger || forAction == WeaponAction.SpecialAttackSecondaryTrigger)
            {
                if (IsActionPlaying((int) WeaponAction.SpecialAttack)) return true;
                return false;
            }
            
            if (_avatar.IsLocalPlayer)
            {
                if (IsPlaying()) return false;
                if (GameManagers.Match != null && forAction == WeaponAction.SpecialAttack && !CanUseSpecialAttack) return false;
            }
            else
            {
                Stop();
            }
            return true;
        }
        
        
        /// <summary>
        /// Raises the attack animation flag, waits one frame, then ends the action through
        /// StopAction, which clears _attacking and lowers the flag again.
        /// </summary>
        protected virtual IEnumerator _AttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Attack, BoolEventData.c_True);
            yield return null;
            StopAction((int) WeaponAction.Attack);
        }

        protected virtual IEnumerator _SecondaryAttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SecondaryAttack, BoolEventData.c_True);
            yield return null;
            StopAction((int) WeaponAction.SecondaryAttack);
        }

        protected virtual IEnumerator _SpecialAttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttack, BoolEventData.c_True);
            yield return null;
            StopAction((int) WeaponAction.SpecialAttack);
        }

        /// <summary>
        /// Turning on starts a countdown only when time is positive; turning off stops the most
        /// recently started one, if any.
        /// </summary>
        protected void ToggleRageCounter(bool toggle, float time = 0f, System.Action counterFinishedEvent = null)
        {
            if (toggle)
            {
                if (time > 0f)
                {
                    _rageCounterRoutine = StartCoroutine(_RageCounter(time, counterFinishedEvent));
                }
            }
            else
            {
                if (_rageCounterRoutine != null) StopCoroutine(_rageCounterRoutine);
            }
        }

        /// <summary>
        /// Counts time down by frame delta and then invokes the callback; with no GameHUD instance
        /// it ends at once without calling it. Example: a time of 1.0 at 60 fps finishes after
        /// about 60 frames.
        /// </summary>
        private IEnumerator _RageCounter(float time, System.Action counterFinishedEvent)
        {
            if (GameHUD.Instance == null) yield break;
            
            while (time > 0f)
            {
                time -= Time.deltaTime;
                yield return null;
            }

            if (counterFinishedEvent != null)
            {
                counterFinishedEvent();
            }
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            base.ItemEffectEventHandler(effectEvent, data);
            switch (effectEvent)
            {
                // Resync is ignored while a special attack already runs or when the payload is not
                // a BoolEventData; otherwise any pending resync is restarted.
                case BossWeaponEffect.c_rageResync:
                    if(IsActionPlaying((int)WeaponAction.SpecialAttack)) return;
                    
                    BoolEventData bData = data as BoolEventData;

                    if (bData == null) return;
                    
                    if(_rageResyncRoutine != null)StopCoroutine(_rageResyncRoutine);

                    _rageResyncRoutine = StartCoroutine(_RageResyncRoutine(bData.value));
                    break;
            }
        }

        /// <summary>
        /// Replays the special attack and, when the flag is true, each trigger a frame apart,
        /// matching the state the master reported. The triggers come after the special because
        /// IsWeaponAvailable accepts them only while the special is playing.
        /// </summary>
        private IEnumerator _RageResyncRoutine(bool secondaryAttack)
        {
            PlayAction((int) WeaponAction.SpecialAttack);

            yield return null;

            if (!secondaryAttack) yield break;
            
            PlayAction((int)WeaponAction.SpecialAttackPrimaryTrigger);

            yield return null;
            
            PlayAction((int) WeaponAction.SpecialAttackSecondaryTrigger);
        }

        /// <summary>
        /// Interpolates from the unscaled time toward the time divided by attack speed, by
        /// primaryAttackSpeedWeight; with _attackSpeed 1 the result equals attackTime for any
        /// weight.
        /// </summary>
        protected float _GetPrimaryAttackTime(float attackTime)
        {
            return Mathf.LerpUnclamped(attackTime, attackTime / _attackSpeed, primaryAttackSpeedWeight);
        }

        /// <summary>
        /// Same formula with secondaryAttackSpeedWeight; its default of 1.2 makes speed changes
        /// count more than a plain division.
        /// </summary>
        protected float _GetSecondaryAttackTime(float attackTime)
        {
           return Mathf.LerpUnclamped(attackTime, attackTime / _attackSpeed, secondaryAttackSpeedWeight);
        }
    }
}
