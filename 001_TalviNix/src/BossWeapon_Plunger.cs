/*
 * Drives a boss weapon with three attacks: a jumping ranged slam, a turning melee swing with up to
 * three upgraded hit variants, and a whirlwind special that loops until a trigger ends it and then
 * drops. PlayAction and StopAction set and clear the per-attack flags, and the matching coroutine
 * runs each attack's timing before calling StopAction itself. Only the local player moves the
 * boss, toggles colliders and raises item events carrying positions and directions. Other avatars
 * just wait out the same timings and play visuals. OnAnimatorEvent turns named animation events
 * into hit payloads, camera shake and vibration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix;
using UdpKit;
using Bolt;
using TalviNix.Assets;

namespace TalviNix {
    /// <summary>
    /// The fields marked protected hold state shared between PlayAction, StopAction, the animator
    /// handler and the coroutines, so a change in one must be matched in the others.
    /// </summary>
    public class BossWeapon_Plunger : BossWeapon {
    // header ============================================================================================
    [Header("Primary Ranged Attack")]
        public float rangedAttackTotalTime = 2.2f;
        /// <summary>
        /// The jump delay runs first, then the air time, and whatever remains of
        /// rangedAttackTotalTime is waited after landing; all three go through
        /// _GetPrimaryAttackTime.
        /// </summary>
        public float rangedAttackJumpTime = 0.2f;
        public float rangedAttackAirTime = 0.5f;
        /// <summary>
        /// Sampled with the elapsed air-time fraction from 0 to 1; the result is the Lerp factor
        /// between the start position and the target, so 0 is the start and 1 is the target.
        /// </summary>
        public AnimationCurve rangedAttackJumpCurve;
        public GameObject rangedSpritePrefab;
        public GameFx rangedHitFx;
        public CurveSet rangedHitCamShake;
        public CurveSet rangedHitVibration;

    [Header("Secondary Melee Attack")]
        public float meleeAttackTotalTime = 1.9f;
        public float meleeAttackTurnTime = 0.3f;
        /// <summary>
        /// The melee swing turns toward the target only when the target is farther than this
        /// distance; nearer targets are hit without turning.
        /// </summary>
        public float meleeTurnMinTargetDistance = 3f;
        public GameFx meleeFx;
        /// <summary>
        /// Indexed 0 to 2 by the UpgradedMeleeHit0, UpgradedMeleeHit1 and UpgradedMeleeHit2
        /// animator events, so it needs at least three entries.
        /// </summary>
        public GameFx[] upgradedMeleeFx;
        /// <summary>
        /// Indexed by the hit direction 0, 1 or 2 chosen in OnAnimatorEvent; both the regular hit
        /// and UpgradedMeleeHit0 use index 0.
        /// </summary>
        public GameObject[] meleeHitSprite;
        protected GameObject[] _meleeSprite = new GameObject[3];
        public CurveSet meleeHitCamShake;
        public CurveSet meleeHitVibration;

    [Header("Special Rage Attack")]
        public float specialAttackEnterTime = 0.2f;
        public float specialAttackJumpTime = 1f;
        public float specialAttackExitTime = 0.2f;
        /// <summary>
        /// Despite the names, these two values are animator speeds, not durations: spinning starts
        /// at the max value and decays toward the min value.
        /// </summary>
        public float whirlwindMinAnimTime = 0.15f;
        public float whirlwindMaxAnimTime = 2f;
        /// <summary>
        /// Reference sizes of the suck effect and the special sprite at scale 1; the config radii
        /// are divided by them to get uniform scale factors.
        /// </summary>
        public float specialSuckFxSize = 18.5f;
        public float specialAttackSpriteSize = 5f;

        public DataAssetReference attractorParams;
        public GameFx specialHitFx;
        public GameFx specialSuckFx;
        public GameFx upgradedSpecialSuckFx;
        public GameObject specialAttackSpritePrefab;
        public CurveSet specialHitCamShake;
        public CurveSet specialHitVibration;

        protected GameObject _rangedSprite;
        protected GameObject _specialSprite;

        /// <summary>
        /// False from the start of the ranged attack until landing, or until StopAction runs; while
        /// false, CanBeInterruptedBy rejects a secondary attack.
        /// </summary>
        protected bool _rangedInterruptable = true;
        /// <summary>
        /// True only during the local whirlwind loop, so a SpecialAttackSecondaryTrigger outside
        /// that loop is ignored.
        /// </summary>
        protected bool _whirlwinding;
        /// <summary>
        /// Reset at each ranged attack start and sent as ids[0] with every RangedHit, so the first
        /// hit of an attack carries 0 and the second carries 1.
        /// </summary>
        protected int _rangedAttackHitCount;
        /// <summary>
        /// Stays 1 unless Setup finds the attractor modifier; it is the divisor in the whirlwind
        /// speed decay.
        /// </summary>
        protected float _attractorModifierDuration = 1f;

        /// <summary>
        /// The upgrade event is raised by the IsUpgraded setter, the reset event at whirlwind end,
        /// and the custom effect event is handled in ItemEffectEventHandler.
        /// </summary>
        private const int c_UpgradeItemEvent = 2;
        private const int c_ResetItemEvent = 4;
        private const int c_CustomEffectEvent = 100;

        /// <summary>
        /// Filled in OnAnimatorEvent as data[0..2] position, data[3..5] forward and data[6] the
        /// MeleeAttackType cast to a number.
        /// </summary>
        private AvatarItem.EffectParamsEventData _meleeHitData = new AvatarItem.EffectParamsEventData(0, 7);
        /// <summary>
        /// Shared by ranged hits (ids[0] plus data[0..2]), the special drop hit and whirlwind
        /// start; each use overwrites commandId and the position first.
        /// </summary>
        private AvatarItem.EffectParamsEventData _positionData = new AvatarItem.EffectParamsEventData(1, 3);
        /// <summary>
        /// Carries only a commandId, switched between WhirlwindSpin during the loop and
        /// WhirlwindEnd afterward.
        /// </summary>
        private AvatarItem.EffectParamsEventData _spinData = new AvatarItem.EffectParamsEventData(0, 0);
        /// <summary>
        /// Written in _AttackRoutine as ids[0] = 1, the target position in data[0..2] and the yaw
        /// in data[3].
        /// </summary>
        private AvatarItem.EffectParamsEventData _attackTelegraphEventData = new AvatarItem.EffectParamsEventData(1, 4);
        private Vector2 _lastCursorDir = Vector2.zero;
        private BossWeaponParams_Plunger _config;
        private BossCursor _cursor;

        /// <summary>
        /// Sent in the melee hit payload so the receiver can tell the regular swing from each
        /// upgraded hit.
        /// </summary>
        public enum MeleeAttackType
        {
            Regular,                
            Upgraded0,
            Upgraded1,
            Upgraded2
        }

        // props ============================================================================================
            public override float PrimaryAttackTime { get { return _GetPrimaryAttackTime(rangedAttackTotalTime); } }
            public override float SecondaryAttackTime { get { return _GetSecondaryAttackTime(meleeAttackTotalTime); } }
            /// <summary>
            /// Only setting true raises the upgrade item event with the Update command; setting
            /// false changes the base value and raises nothing.
            /// </summary>
            public override bool IsUpgraded {
                get {
                    return base.IsUpgraded;
                }
                set {
                    base.IsUpgraded = value;
                    if (value == true)
                    {
                        _commandIdEventData.commandId = (int)BossWeaponEffect_Plunger.UpdateType.Update;
                        _avatar.TriggerItemEvent(c_UpgradeItemEvent, this.id, _commandIdEventData);
                    }
                }
            }

        // methods ============================================================================================

        public override void Setup(Avatar avatar) {
            // The base setup runs first because _avatar and parameters are read below.
            base.Setup(avatar);
            // Looked up by the parameters name and cast with as, so a config of another type
            // leaves _config null.
            this._config = MatchMode.Parameters.GetBossWeapon(this.parameters.name) as BossWeaponParams_Plunger;
            // The null checks make repeated Setup calls reuse the existing instances instead of
            // creating new ones; the instances start hidden.
            if (this._rangedSprite == null && this.rangedSpritePrefab != null) {
                this._rangedSprite = Instantiate(this.rangedSpritePrefab);
                this._rangedSprite.SetActive(false);
            }
            if (this._specialSprite == null && this.specialAttackSpritePrefab != null) {
                this._specialSprite = Instantiate(this.specialAttackSpritePrefab);
                this._specialSprite.SetActive(false);
                // For example, a rageRadius of 10 with a sprite size of 5 gives a scale of 2 on
                // every axis.
                float scaleFactor = (this._config.rageRadius/this.specialAttackSpriteSize);
                this._specialSprite.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            }

            // Only the local player reads the modifier duration and prepares the telegraph
            // command.
            if (_avatar.IsLocalPlayer)
            {
                if (GameManagers.Match != null)
                {
                    int index;
                    // If no modifier is found, or no match is running, the default duration of 1
                    // is kept.
                    ModifierParameters modifier = MatchMode.Parameters.GetModifier(this.attractorParams.name, out index);
                    if (modifier)
                        this._attractorModifierDuration = modifier.duration;
                }
                this._attackTelegraphEventData.commandId = (int)BossWeaponEffect_Plunger.UpdateType.AttackTelegraph;
            }
        }

        /// <summary>
        /// Base refusals win; beyond them, the only added rule blocks a secondary attack during the
        /// non-interruptible part of a ranged attack.
        /// </summary>
        public override bool CanBeInterruptedBy(int actionId) {
            if (base.CanBeInterruptedBy(actionId) == false)
                return false;

            WeaponAction action = (WeaponAction)actionId;

            switch (action) {
                case WeaponAction.SecondaryAttack:
                    // Both conditions must hold: a secondary attack is still allowed once the
                    // ranged attack has landed and set _rangedInterruptable back to true.
                    if (IsActionPlaying((int)WeaponAction.Attack) == true && _rangedInterruptable == false)
                        return false;
                break;
            }

            return true;
        }

        /// <summary>
        /// An unavailable action returns before base.PlayAction, so none of the flags below change.
        /// </summary>
        public override void PlayAction(int actionId) {
            WeaponAction action = (WeaponAction)actionId;

            if (!IsWeaponAvailable(action))
                return;

            base.PlayAction(actionId);

            switch (action) {
                case WeaponAction.Attack:
                    // These are set at the start of each ranged attack so that a swing cannot cut
                    // into the jump and the hit numbering restarts at 0.
                    this._rangedInterruptable = false;
                    this._rangedAttackHitCount = 0;
                    break;

                case WeaponAction.SecondaryAttack:
                    if (this._avatar.IsLocalPlayer == true) {
                        RotationRoot = true;
                    }
                    break;

                case WeaponAction.SpecialAttack:
                    if (this._avatar.IsLocalPlayer)
                    {
                        // Zeroes the boss rigidbody velocity so the whirlwind starts from rest.
                        BossController.instance.MyRigidbody.velocity = 
                            Vector3.zero;
                    }
                    break;

                case WeaponAction.SpecialAttackPrimaryTrigger:
                    // This flag ends the whirlwind wait loops in _SpecialAttackRoutine, on both
                    // local and non-local avatars.
                    this._specialPrimaryTrigger = true;
                    break;

                case WeaponAction.SpecialAttackSecondaryTrigger:
                    // Each accepted trigger is consumed by the whirlwind loop, which resets the
                    // speed decay and raises a spin event.
                    if (this._whirlwinding)
                        this._specialSecondaryTrigger = true;
                    break;
            }
        }

        /// <summary>
        /// The IsActionPlaying guard makes the routines' own StopAction calls harmless after the
        /// action has already been stopped elsewhere.
        /// </summary>
        public override void StopAction(int actionId) {
            if (IsActionPlaying(actionId) == false)
                return;
            base.StopAction(actionId);

            switch ((WeaponAction)actionId) {
                case WeaponAction.Attack:
                    if (this._avatar.IsLocalPlayer == true)
                    {
                        // These lines undo what _AttackRoutine set for the air phase, so an attack
                        // interrupted mid-jump still gets its colliders, ground check and gizmo
                        // snapping back.
                        this._avatar.AvatarState.ToggleColliders(true);
                        BossController.instance.groundRaycheck = true;
                        RotationRoot = false;
                        BossController.instance.snapControllerGizmo = true;
                        this._rangedInterruptable = true;
                    }
                    break;
                case WeaponAction.SecondaryAttack:
                    if (this._avatar.IsLocalPlayer == true) {
                        RotationRoot = false;
                    }
                    break;
                case WeaponAction.SpecialAttack:
                    if (this._avatar.IsLocalPlayer && BossController.instance)
                    {
                        RotationRoot = false;
                    }
                    // Both suck effects are stopped because either one may have been played,
                    // depending on IsUpgraded at the start.
                    upgradedSpecialSuckFx.StopFx();
                    specialSuckFx.StopFx();                    
                    break;
            }
        }

        /// <summary>
        /// The three action checks are independent, so one event name can only act under the action
        /// that is playing when it arrives.
        /// </summary>
        public override void OnAnimatorEvent(string name) {
            base.OnAnimatorEvent(name);

            // Maps each melee event name to an attack type, a sprite index and an effect; names
            // that do not match leave validEvent false and do nothing.
            if (IsActionPlaying((int)WeaponAction.SecondaryAttack)) {
                bool validEvent = false;
                MeleeAttackType type = MeleeAttackType.Regular;
                int direction = -1;
                GameFx fx = null;
                switch (name) {
                    case "MeleeHit":
                        validEvent = true;
                        type = MeleeAttackType.Regular;
                        direction = 0;
                        fx = meleeFx;
                        break;
                    case "UpgradedMeleeHit0":
                        validEvent = true;
                        type = MeleeAttackType.Upgraded0;
                        direction =0;
                        fx = upgradedMeleeFx[0];
                        break;
                    case "UpgradedMeleeHit1":
                        validEvent = true;
                        type = MeleeAttackType.Upgraded1;
                        direction = 1;
                        fx = upgradedMeleeFx[1];
                        break;
                    case "UpgradedMeleeHit2":
                        validEvent = true;
                        type = MeleeAttackType.Upgraded2;
                        direction = 2;
                        fx = upgradedMeleeFx[2];
                        break;
                }
                if (validEvent)
                {                    
                    // Only the local player builds and raises the hit payload and feels the shake
                    // and vibration; effects and sprites below play on every avatar.
                    if (_avatar.IsLocalPlayer == true)
                    {
                        _meleeHitData.commandId = (int)BossWeaponEffect_Plunger.UpdateType.MeleeAttackHit;                        
                        _meleeHitData.data[0] = this._transform.position.x;
                        _meleeHitData.data[1] = this._transform.position.y;
                        _meleeHitData.data[2] = this._transform.position.z;
                        _meleeHitData.data[3] = this._transform.forward.x;
                        _meleeHitData.data[4] = this._transform.forward.y;
                        _meleeHitData.data[5] = this._transform.forward.z;
                        _meleeHitData.data[6] = (int)type;
                        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, this.id , _meleeHitData);
                        
                        // hit effects for local:

                        if (meleeHitCamShake && GameCamera.instance)
                            GameCamera.instance.Shake(meleeHitCamShake.GetCurve());
                        if (meleeHitVibration && _inputFeedback)
                            _inputFeedback.PlayVibrationCurve(meleeHitVibration.GetCurve());

                    }
                    if (fx != null)
                        fx.PlayFx();
                    // direction is always 0 to 2 here, because validEvent is set only by cases
                    // that also set it.
                    if (meleeHitSprite[direction] != null)
                        meleeHitSprite[direction].SetActive(true);
                }
            }

            if (IsActionPlaying((int)WeaponAction.Attack)) {
                if (name == "RangedHit") {
                    if (_avatar.IsLocalPlayer == true) {
                        _positionData.commandId = (int)BossWeaponEffect_Plunger.UpdateType.RangedAttackHit;
                        // The count is read before it is incremented, so ids[0] is the zero-based
                        // hit index within the current ranged attack.
                        _positionData.ids[0] = (ushort)this._rangedAttackHitCount;
                        this._rangedAttackHitCount++;
                        _positionData.data[0] = this._transform.position.x;
                        _positionData.data[1] = this._transform.position.y;
                        _positionData.data[2] = this._transform.position.z;
                        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, this.id, _positionData);

                        // hit effects for local:

                        if (rangedHitCamShake && GameCamera.instance)
                            GameCamera.instance.Shake(rangedHitCamShake.GetCurve());
                        if (rangedHitVibration && _inputFeedback)
                            _inputFeedback.PlayVibrationCurve(rangedHitVibration.GetCurve());
                    }                    
                    
                    if (rangedHitFx)
                        rangedHitFx.PlayFx();
                }
            }

            if (IsActionPlaying((int)WeaponAction.SpecialAttack)) {
                // DropHit reuses _positionData with the SpecialAttackHit command and sends only
                // the position, with no id.
                if (name == "DropHit") {
                    if (this._avatar.IsLocalPlayer == true) {
                        _positionData.commandId = (int)BossWeaponEffect_Plunger.UpdateType.SpecialAttackHit;
                        _positionData.data[0] = this._transform.position.x;
                        _positionData.data[1] = this._transform.position.y;
                        _positionData.data[2] = this._transform.position.z;
                        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, this.id, _positionData);
                        // hit effects for local:
                        if (specialHitCamShake && GameCamera.instance)
                            GameCamera.instance.Shake(specialHitCamShake.GetCurve());
                        if (specialHitVibration && _inputFeedback)
                            _inputFeedback.PlayVibrationCurve(specialHitVibration.GetCurve());
                    }
                    if (specialHitFx)
                        specialHitFx.PlayFx();
                }
            }
        }

        /// <summary>
        /// Data that is not an AvatarItemEffect.EventData returns after the base handler runs.
        /// </summary>
        public override void ItemEffectEventHandler(int effectEvent, IEventData data) {
            base.ItemEffectEventHandler(effectEvent, data);

            AvatarItemEffect.EventData effectData = data as AvatarItemEffect.EventData;
            if (effectData == null)
                return;

            switch(effectEvent)
			{
				case c_CustomEffectEvent:
					// ids[0] chooses the sprite: 0 chooses none and 1 chooses the ranged sprite.
					// Any other value also leaves it null, so nothing is shown.
					int customCommandId = effectData.ids[0];
                    GameObject effectSprite = null;
                    switch(customCommandId)
                    {
                        case 0:
                            effectSprite = null;
                            break;
                        case 1:
                            effectSprite = this._rangedSprite;
                            break;
                    }
                    if (effectSprite)
                    {
                        // This reads the same layout that _AttackRoutine writes into the telegraph
                        // payload: a position in data[0..2] and a yaw in degrees in data[3].
                        effectSprite.transform.position = new Vector3(effectData.data[0], effectData.data[1], effectData.data[2]);
                        effectSprite.transform.rotation = Quaternion.Euler(0.0f, effectData.data[3], 0.0f);
                        effectSprite.gameObject.SetActive(true);
                    }
				break;
			}
        }
        /// <summary>
        /// On the local player the boss jumps from its current position to _targetPos. Other
        /// avatars only wait the scaled total time before StopAction.
        /// </summary>
        protected override IEnumerator _AttackRoutine() {
            this._avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Attack, BoolEventData.c_True);
            if (_avatar.IsLocalPlayer) {
                Vector3 initialPos = BossController.instance.transform.position;
                Vector3 targetPos = this._targetPos;

                // The telegraph is raised before the jump delay, so the target marker appears
                // before the boss leaves the ground.
                this._attackTelegraphEventData.ids[0] = 1;
                this._attackTelegraphEventData.data[0] = targetPos.x;
                this._attackTelegraphEventData.data[1] = targetPos.y;
                this._attackTelegraphEventData.data[2] = targetPos.z;
                this._attackTelegraphEventData.data[3] = transform.rotation.eulerAngles.y;                
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, this.id, this._attackTelegraphEventData);

                float jumpTime = this._GetPrimaryAttackTime(rangedAttackJumpTime);
                yield return new WaitForSeconds(jumpTime);

                // Colliders, the ground raycast and gizmo snapping are turned off for the air
                // phase; StopAction and the landing step both turn them back on.
                _avatar.AvatarState.ToggleColliders(false);
                BossController.instance.groundRaycheck = false;
                RotationRoot = true;
                BossController.instance.snapControllerGizmo = false;

                float airTime = this._GetPrimaryAttackTime(rangedAttackAirTime);
                float time = 0.0f;
                // Steps by fixedDeltaTime in time with WaitForFixedUpdate; for example, an airTime
                // of 0.5 with a step of 0.02 gives 25 moves along the curve.
                while (time < airTime) {
                    float c = rangedAttackJumpCurve.Evaluate(time/airTime);
                    Vector3 nextPos = Vector3.Lerp(initialPos, targetPos, c);
                    BossController.instance.MoveTowards(nextPos);
                    time += Time.fixedDeltaTime;
                    yield return new WaitForFixedUpdate();
                }
                
                this._avatar.AvatarState.ToggleColliders(true);
                BossController.instance.groundRaycheck = true;
                BossController.instance.snapControllerGizmo = true;
                // Landing makes the attack interruptible again for the rest of its time.
                this._rangedInterruptable = true;
                // Waits what remains of the total; with scaled times of 2.2, 0.2 and 0.5 this is
                // 2.2 − 0.7 = 1.5 seconds.
                yield return new WaitForSeconds(this._GetPrimaryAttackTime(rangedAttackTotalTime) - (jumpTime + airTime));
            } else {
                yield return new WaitForSeconds(this._GetPrimaryAttackTime(rangedAttackTotalTime));
            }
            this.StopAction((int)WeaponAction.Attack);
        }

        /// <summary>
        /// On the local player this first turns toward the target, then waits the full scaled melee
        /// time, so the turn adds to the swing's total duration.
        /// </summary>
        protected override IEnumerator _SecondaryAttackRoutine() {
            this._avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SecondaryAttack, BoolEventData.c_True);

            if (_avatar.IsLocalPlayer) {
                if ((this._targetPos - this.transform.position).magnitude > this.meleeTurnMinTargetDistance) {
                    Quaternion initialRotation = BossController.instance.transform.rotation;
                    // Faces from the weapon's position, passed through WithY with the target
                    // height, toward _targetPos, with world up as up.
                    Quaternion targetRotation = Quaternion.LookRotation(this._targetPos - this.transform.position.WithY(this._targetPos.y), Vector3.up);
                    float time = 0.0f;
                    while (time < this.meleeAttackTurnTime) {
                        float t = time/this.meleeAttackTurnTime;
                        BossController.instance.Rotate(Quaternion.Slerp(initialRotation, targetRotation, t));
                        time += Time.fixedDeltaTime;
                        yield return new WaitForFixedUpdate();
                    }
                    // The loop ends with t just under 1, so the final Rotate sets the exact target
                    // rotation.
                    BossController.instance.Rotate(targetRotation);
                }
                yield return new WaitForSeconds(this._GetSecondaryAttackTime(meleeAttackTotalTime));
            } else {
                yield return new WaitForSeconds(this._GetSecondaryAttackTime(meleeAttackTotalTime));
            }
            this.StopAction((int)WeaponAction.SecondaryAttack);
        }

        /// <summary>
        /// Loops the whirlwind until _specialPrimaryTrigger is set, then drops and exits; the local
        /// branch also drives spin input, the rage timer and the item events.
        /// </summary>
        protected override IEnumerator _SpecialAttackRoutine() {
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttack, BoolEventData.c_True);
            if (_avatar.IsLocalPlayer) {
                _specialPrimaryTrigger = false;
                if (BossController.instance)
                    RotationRoot = true;
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_True);
                this.TogglePrimaryTriggerListener(true);
                // When the rage counter runs out, the callback fires the primary trigger, ending
                // the loop the same way a player trigger does.
                this.ToggleRageCounter(true, this._config.rageTimer, () => {
                    BossController.instance.SpecialAttackPrimaryTrigger();
                });
                _positionData.commandId = (int)BossWeaponEffect_Plunger.UpdateType.WhirlwindStart;
                _positionData.data[0] = this._transform.position.x;
                _positionData.data[1] = this._transform.position.y;
                _positionData.data[2] = this._transform.position.z;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, this.id, _positionData);

                // scale suck fx:

                float scaleFactor = (this._config.suckRadius/this.specialSuckFxSize);
                // IsUpgraded is read once here, so the effect started is the same one stopped
                // after the loop, even if the upgrade changes mid-spin.
                GameFx usedSuckFx = IsUpgraded ? upgradedSpecialSuckFx : specialSuckFx;

                // For example, a suckRadius of 37 over the reference size of 18.5 gives a scale of
                // 2.
                usedSuckFx.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
                usedSuckFx.PlayFx();

                _spinData.commandId = (int)BossWeaponEffect_Plunger.UpdateType.WhirlwindSpin;
                this._whirlwinding = true;
                Animator animator = _avatar.Geometry.animator;
                this.ToggleSecondaryTriggerListener(true);
                float attractorTime = Time.time;

                // Runs once per frame until the primary trigger; each spin trigger restarts
                // attractorTime and raises one WhirlwindSpin event.
                while (this._specialPrimaryTrigger == false) {
                    if (this._specialSecondaryTrigger == true) {
                        attractorTime = Time.time;
                        this._specialSecondaryTrigger = false;
                        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, this.id, _spinData);
                    }
                    
                    // Speed falls linearly from the max to the min value over
                    // _attractorModifierDuration after the last spin: with defaults it is 2 at 0
                    // s, 1.075 at 0.5 s and 0.15 from 1 s on.
                    animator.speed = Mathf.Lerp(whirlwindMaxAnimTime, whirlwindMinAnimTime, Mathf.Clamp01((Time.time - attractorTime) / this._attractorModifierDuration));

                    yield return null;
                }
                // The speed is restored before the drop animation so later animations do not play
                // at whirlwind speed.
                animator.speed = 1.0f;

                usedSuckFx.StopFx();

                // The secondary listener is turned off before WhirlwindEnd and the reset event are
                // raised, so no further spin triggers arrive.
                this.ToggleSecondaryTriggerListener(false);
                _spinData.commandId = (int)BossWeaponEffect_Plunger.UpdateType.WhirlwindEnd;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, this.id, _spinData);                
                _avatar.TriggerItemEvent(c_ResetItemEvent, this.id, AvatarItem.EffectParamsEventData.c_Empty);                
                BossGeometry_Plunger plungerGeo = (BossGeometry_Plunger)_avatar.Geometry;
                plungerGeo.StopWhirlwind();
                this._whirlwinding = false;
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_False);
                this.TogglePrimaryTriggerListener(false);
                this.ToggleRageCounter(false, 0);
                // The special sprite is placed at the weapon's position at the moment of the drop.
                if (this._specialSprite) {
                    this._specialSprite.transform.position = this.transform.position;
                    this._specialSprite.SetActive(true);
                }
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackTrigger, BoolEventData.c_True);

                // The two waits run back to back, so the drop lasts specialAttackJumpTime plus
                // specialAttackExitTime, 1.2 seconds with defaults.
                yield return new WaitForSeconds(this.specialAttackJumpTime);
                yield return new WaitForSeconds(this.specialAttackExitTime);
                RotationRoot = false;
            } else {
                // Non-local avatars clear the trigger and wait for a SpecialAttackPrimaryTrigger
                // through PlayAction to end the loop.
                _specialPrimaryTrigger = false;
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_True);
                float scaleFactor = (this._config.suckRadius/this.specialSuckFxSize);
                GameFx usedSuckFx = IsUpgraded ? upgradedSpecialSuckFx : specialSuckFx;
                usedSuckFx.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
                usedSuckFx.PlayFx();

                Animator animator = _avatar.Geometry.animator;
                // Without spin input here, a fixed middle speed is used: (0.15 + 2) × 0.5 = 1.075
                // with defaults.
                animator.speed = (this.whirlwindMinAnimTime + this.whirlwindMaxAnimTime)*0.5f;
                while (this._specialPrimaryTrigger == false) {
                    yield return null;
                }
                animator.speed = 1.0f;
                usedSuckFx.StopFx();

                BossGeometry_Plunger plungerGeo = (BossGeometry_Plunger)_avatar.Geometry;
                plungerGeo.StopWhirlwind();
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_False);
                if (this._specialSprite) {
                    this._specialSprite.transform.position = this.transform.position;
                    this._specialSprite.SetActive(true);
                }
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackTrigger, BoolEventData.c_True);

                yield return new WaitForSeconds(this.specialAttackJumpTime);
                yield return new WaitForSeconds(this.specialAttackExitTime);
            }
            // Both branches end here, and StopAction then stops the suck effects and, on the local
            // player, releases root rotation.
            this.StopAction((int)WeaponAction.SpecialAttack);
        }
    }
}
