/*
 * Runs a boss's three attacks and mirrors them on other clients. The ranged attack is a timed
 * window, and the animator events "LeftBulletSpawn" and "RightBulletSpawn" pack a spawn point and
 * a target into float payloads sent through TriggerItemEvent. The secondary attack moves the boss
 * along two curves, then sends BeginSlap and EndSlap commands. The special attack jumps, waits for
 * a primary trigger or a rage timeout, then drops onto _targetPos. PlayAction and StopAction
 * bracket these routines by toggling colliders, ground raycheck and rotation settings, and Setup
 * must run first because it creates the sprites, the pool and _config.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class BossWeapon_Bread : BossWeapon
    {
        /// <summary>
        /// Values written into commandId of the hit payload; TriggerDrop (value 0) tags the
        /// secondary melee hit.
        /// </summary>
        public enum ItemCommand
        {
            TriggerDrop
        }

        [Header("Primary Ranged Attack")]
        public float attackTotalTime       = 1f;
        public Vector3 rangedSpriteOffset  = new Vector3(0f, 1f, 0f);

        [Header("Secondary Melee Attack")]
        public AnimationCurve secondaryAttackHeightCurve;
        public AnimationCurve secondaryAttackDistanceCurve;
        public float secondaryAttackMaxHeight    = 1f;
        public float secondaryAttackMaxDistance  = 12f;
        /// <summary>
        /// Phase boundaries measured from the start: the drop ends at DropTime, the grounded wait
        /// runs to GroundedTime, and the rest runs to TotalTime. The waits are differences (0.6 s
        /// and 0.3 s with the defaults), so keeping drop &lt;= grounded &lt;= total makes them add
        /// up to the total.
        /// </summary>
        public float secondaryAttackTotalTime    = 1.5f;
        public float secondaryAttackDropTime     = 0.6f;
        public float secondaryAttackGroundedTime = 1.2f;
        public GameObject secondaryAttackSprite;

        [Header("Special Attack")]
        public float specialAttackJumpTime = 1f;
        public float specialAttackTotalDropTime = 0.6f;
        public float specialAttackGroundedTime = 0.5f;
        public ParticleSystem    specialAttackBlastFx;
        public GameObject        specialAttackSprite;

        [Header("Spawn points")]
        public Transform leftSpawnPoint;
        public Transform rightSpawnPoint;

        [Header("Feedback")]
        public CurveSet secondaryAttackShake;
        public CurveSet specialAttackShake;
        public CurveSet secondaryAttackVibration;
        public CurveSet specialAttackVibration;

        /// <summary>
        /// Set only on a non-local boss whose special attack starts while the hero has lookAtBoss
        /// on. The SpecialAttackPrimaryTrigger case turns lookAtBoss back on once and then clears
        /// this flag.
        /// </summary>
        protected bool _restoreHeroLookAtBoss = false;

        /// <summary>
        /// Filled by GetComponent in Setup; ItemEffectEventHandler checks it before taking a
        /// sprite.
        /// </summary>
        protected ObjectPool     _rangedSpritePool;
        /// <summary>
        /// Per-weapon instances created once in Setup and kept inactive until a routine moves and
        /// activates them.
        /// </summary>
        protected GameObject     _secondaryAttackSprite;
        protected GameObject     _specialAttackSprite;
        /// <summary>
        /// Reused hit buffer: each send overwrites commandId and data[0], and the melee hit also
        /// writes data[1]. The special hit leaves data[1] holding whatever value was written last.
        /// </summary>
        private AvatarItem.EffectParamsEventData _hitEventData  = new AvatarItem.EffectParamsEventData(0, 2);
        /// <summary>
        /// Reused bullet buffer; each spawn event rewrites data[0] through data[6] before sending.
        /// </summary>
        private AvatarItem.EffectParamsEventData _projectileEventData  = new AvatarItem.EffectParamsEventData(0, 7);
        /// <summary>
        /// Stays null unless parameters.name is non-empty and the lookup returns a
        /// BossWeaponParams_Bread. It supplies bulletRadius, flakRadius and rageTimer.
        /// </summary>
        private BossWeaponParams_Bread _config;

        #region Accessors
        /// <summary>
        /// Both attack times pass the inspector totals through the base helpers, so the routines
        /// and these accessors use the same values.
        /// </summary>
        public override float PrimaryAttackTime
        {
            get { return _GetPrimaryAttackTime(attackTotalTime); }
        }

        public override float SecondaryAttackTime
        {
            get { return _GetSecondaryAttackTime(secondaryAttackTotalTime); }
        }
        #endregion

        #region Life cycle

        /// <summary>
        /// Must run before any attack routine or event handler, which use the pool, the sprite
        /// instances and _config. The `as` cast yields null when the looked-up params are of
        /// another type.
        /// </summary>
        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);

            _rangedSpritePool = GetComponent<ObjectPool>();

            // Unity's object truth test is false when the prefab field is unassigned, so no
            // instance is made.
            if (secondaryAttackSprite)
            {
                _secondaryAttackSprite = Instantiate(secondaryAttackSprite);
                _secondaryAttackSprite.SetActive(false);
            }

            if (specialAttackSprite)
            {
                _specialAttackSprite = Instantiate(specialAttackSprite);
                _specialAttackSprite.SetActive(false);
            }

            if (!string.IsNullOrEmpty(parameters.name))
            {
                _config = MatchMode.Parameters.GetBossWeapon(parameters.name) as BossWeaponParams_Bread;
            }
        }

        #endregion // Life cycle

        #region Events
        /// <summary>
        /// Returns before base.PlayAction when the weapon is unavailable, so nothing changes. Only
        /// the two special-attack actions get extra handling here.
        /// </summary>
        public override void PlayAction(int actionId)
        {
            if (!IsWeaponAvailable((WeaponAction)actionId)) return;

            base.PlayAction(actionId);

            switch ((WeaponAction)actionId)
            {
                case WeaponAction.SpecialAttack:
                    // The local boss turns off its colliders and ground raycheck so it can pass
                    // the floor during the jump, and its velocity is zeroed. StopAction and the
                    // end of the routine switch these back on.
                    if (_avatar.IsLocalPlayer)
                    {
                        // Get past the floor
                        _avatar.AvatarState.ToggleColliders(false);

                        BossController.instance.groundRaycheck = false;

                        // Reset boss velocity
                        BossController.instance.MyRigidbody.velocity = Vector3.zero;
                    }
                    else if (HeroController.instance && HeroController.instance.lookAtBoss)
                    {
                        // On other clients the hero stops facing the boss while it is airborne,
                        // and the flag records that it had been on.
                        _restoreHeroLookAtBoss = true;
                        HeroController.instance.lookAtBoss = false;
                    }
                    break;

                case WeaponAction.SpecialAttackPrimaryTrigger:
                    // This flag releases the wait loops in _SpecialAttackRoutine on both the local
                    // and the remote path.
                    _specialPrimaryTrigger = true;

                    // Restores the hero's lookAtBoss only if PlayAction turned it off for this
                    // attack.
                    if (!_avatar.IsLocalPlayer && HeroController.instance && _restoreHeroLookAtBoss)
                    {
                        _restoreHeroLookAtBoss = false;
                        HeroController.instance.lookAtBoss = true;
                    }
                    break;
            }
        }
        /// <summary>
        /// Returns before base.StopAction when the action is not playing.
        /// </summary>
        public override void StopAction(int actionId)
        {
            if (!IsActionPlaying(actionId)) return;

            base.StopAction(actionId);

            switch ((WeaponAction)actionId)
            {
                // Undoes what the secondary routine and the MeleeHit event set. `&= ~` clears only
                // the FreezeRotationY bit and keeps the other constraints, and the colliders come
                // back on.
                case WeaponAction.SecondaryAttack:
                    if (BossController.instance)
                    {
                        RotationRoot = false;
                        BossController.instance.MyRigidbody.constraints &= ~RigidbodyConstraints.FreezeRotationY;

                        // Enable collisions
                        _avatar.AvatarState.ToggleColliders(true);
                    }
                    break;

                case WeaponAction.SpecialAttack:
                    // Undoes the local special-attack setup: colliders, ground raycheck,
                    // RotationRoot and the snap gizmo.
                    if (_avatar.IsLocalPlayer)
                    {
                        // Enable collisions
                        _avatar.AvatarState.ToggleColliders(true);

                        if (BossController.instance)
                        {
                            BossController.instance.groundRaycheck = true;

                            RotationRoot = false;

                            BossController.instance.snapControllerGizmo = true;
                        }
                    }
                    break;
            }
        }

        #endregion //  Events


        #region Event handlers

        /// <summary>
        /// Each attack flag is checked on its own, so an event name only acts while its attack
        /// runs; for example, "MeleeHit" outside the secondary attack is ignored.
        /// </summary>
        public override void OnAnimatorEvent(string name)
        {
            base.OnAnimatorEvent(name);

            if (_secondaryAttacking)
            {
                if (name == "MeleeHit")
                {
                    // Payload: TriggerDrop command, data[0] the grounded time, data[1] 1 if
                    // upgraded else 0. For example, an upgraded hit with the defaults sends {1.2,
                    // 1}.
                    _hitEventData.commandId = (int)ItemCommand.TriggerDrop;
                    _hitEventData.data[0] = secondaryAttackGroundedTime;
                    _hitEventData.data[1] = IsUpgraded ? 1 : 0;

                    // Trigger gameplay on other clients
                    _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _hitEventData);

                    if (secondaryAttackShake != null && GameCamera.instance)
                    {
                        GameCamera.instance.Shake(secondaryAttackShake.GetCurve(CurveType.Shake));
                    }

                    if (secondaryAttackVibration != null && _inputFeedback)
                    {
                        _inputFeedback.PlayVibrationCurve(secondaryAttackVibration.GetCurve(CurveType.Vibration));
                    }

                    // The local boss stays without colliders from the hit until the secondary
                    // routine's grounded phase ends.
                    if (_avatar.IsLocalPlayer)
                    {
                        _avatar.AvatarState.ToggleColliders(false);
                    }
                }
            }

            if (_specialAttacking)
            {
                if (name == "DropHit")
                {
                    // Only data[0] is rewritten here. The command id comes from
                    // BossWeaponEffect_Bread.UpdateType rather than ItemCommand.
                    _hitEventData.commandId = (int)BossWeaponEffect_Bread.UpdateType.SpecialAttackHit;
                    _hitEventData.data[0] = specialAttackGroundedTime;

                    // Trigger gameplay on other clients
                    _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _hitEventData);

                    
                    if (specialAttackBlastFx)
                    {
                        // `true` also plays child particle systems; the blast plays only on this
                        // client.
                        specialAttackBlastFx.Play(true);
                    }

                    if (specialAttackShake != null && GameCamera.instance)
                    {
                        GameCamera.instance.Shake(specialAttackShake.GetCurve(CurveType.Shake));
                    }

                    if (specialAttackVibration != null && _inputFeedback)
                    {
                        _inputFeedback.PlayVibrationCurve(specialAttackVibration.GetCurve(CurveType.Vibration));
                    }
                }
            }

            if (_attacking)
            {
                switch (name)
                {
                    // Bullet payload: data[0..2] are the spawn point's world position, data[3..5]
                    // the target with y raised by bulletRadius, and data[6] the upgrade flag. For
                    // example, target y 0 with radius 0.5 sends data[4] = 0.5.
                    case "LeftBulletSpawn":
                        _projectileEventData.commandId               = (int)BossWeaponEffect_Bread.UpdateType.LeftSpawnBullet;
                        _projectileEventData.data[0]                 = leftSpawnPoint.position.x;
                        _projectileEventData.data[1]                 = leftSpawnPoint.position.y;
                        _projectileEventData.data[2]                 = leftSpawnPoint.position.z;
                        _projectileEventData.data[3]                 = _targetPos.x;
                        _projectileEventData.data[4]                 = _targetPos.y + _config.bulletRadius;
                        _projectileEventData.data[5]                 = _targetPos.z;
                        _projectileEventData.data[6]                 = IsUpgraded ? 1 : 0;

                        // Trigger gameplay on other clients
                        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _projectileEventData);
                        break;

                    case "RightBulletSpawn":
                        _projectileEventData.commandId               = (int)BossWeaponEffect_Bread.UpdateType.RightSpawnBullet;
                        _projectileEventData.data[0]                 = rightSpawnPoint.position.x;
                        _projectileEventData.data[1]                 = rightSpawnPoint.position.y;
                        _projectileEventData.data[2]                 = rightSpawnPoint.position.z;
                        _projectileEventData.data[3]                 = _targetPos.x;
                        _projectileEventData.data[4]                 = _targetPos.y + _config.bulletRadius;
                        _projectileEventData.data[5]                 = _targetPos.z;
                        _projectileEventData.data[6]                 = IsUpgraded ? 1 : 0;

                        // Trigger gameplay on other clients
                        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _projectileEventData);
                        break;
                }
            }
        }

        /// <summary>
        /// Only AvatarItemEffect.EventData is handled, and only a DamageTelegraph whose ids[0] is
        /// LeftSpawnBullet spawns a sprite. The sprite is placed at data[0..2] plus
        /// rangedSpriteOffset and turned by data[3] degrees of yaw. Its uniform scale is twice
        /// flakRadius, so a radius of 1.5 gives a scale of 3.
        /// </summary>
        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            base.ItemEffectEventHandler(effectEvent, data);

            var itemData = data as AvatarItemEffect.EventData;
            if (itemData == null) return;

            if (effectEvent == BossWeaponEffect.c_ItemEffectEvent_DamageTelegraph)
            {
                int commandId = itemData.ids[0];
                if (commandId == (int)BossWeaponEffect_Bread.UpdateType.LeftSpawnBullet && _rangedSpritePool)
                {
                    GameObject rangedSprite       = _rangedSpritePool.Get();
                    rangedSprite.transform.position        = new Vector3(itemData.data[0], itemData.data[1], itemData.data[2]) + rangedSpriteOffset;
                    rangedSprite.transform.rotation        = Quaternion.Euler(0f, itemData.data[3], 0f);
                    rangedSprite.transform.localScale      = new Vector3(_config.flakRadius * 2f, _config.flakRadius * 2f, _config.flakRadius * 2f);
                    rangedSprite.SetActive(true);
                }
            }
        }

        #endregion // Event handlers


        #region Attack routines

        /// <summary>
        /// Counts frame time until the ranged window ends, then stops the action itself.
        /// </summary>
        protected override IEnumerator _AttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Attack, BoolEventData.c_True);

            float time = 0f;
            float rangedAttkTime = _GetPrimaryAttackTime(attackTotalTime);
            while (time < rangedAttkTime)
            {
                time += Time.deltaTime;
                yield return null;
            }

            StopAction((int)WeaponAction.Attack);
        }

        /// <summary>
        /// Three phases: a curve-driven drop in fixed steps, a grounded wait bracketed by BeginSlap
        /// and EndSlap, then the remaining time. Without a BossController it only waits the total
        /// time.
        /// </summary>
        protected override IEnumerator _SecondaryAttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SecondaryAttack, BoolEventData.c_True);

            if (_secondaryAttackSprite)
            {
                // The sprite appears at the weapon's own pose at launch and is not moved
                // afterwards.
                _secondaryAttackSprite.transform.position = transform.position;
                _secondaryAttackSprite.transform.rotation = transform.rotation;
                _secondaryAttackSprite.SetActive(true);
            }

            if (BossController.instance)
            {
                if (BossController.instance)
                {
                    RotationRoot = true;

                    // Freeze Y rotation
                    BossController.instance.MyRigidbody.constraints |= RigidbodyConstraints.FreezeRotationY;
                }

                // The start position is captured once, so each curve sample is an offset from the
                // launch spot; transform.forward is read again on every step.
                Vector3 initialPosition = BossController.instance.transform.position;

                float time = 0f;
                float dropTime = _GetSecondaryAttackTime(secondaryAttackDropTime);
                // The loop advances by fixedDeltaTime per physics step, so t never reaches 1. For
                // example, dropTime 0.6 with a 0.02 step gives 30 samples, the last at t ≈ 0.967.
                // A dropTime of 0 skips the loop and avoids the division.
                while (time < dropTime)
                {
                    float t = time / dropTime;
                    float h = secondaryAttackHeightCurve.Evaluate(t) * secondaryAttackMaxHeight;
                    float z = secondaryAttackDistanceCurve.Evaluate(t) * secondaryAttackMaxDistance;
                    Vector3 pos = initialPosition + (transform.forward * z) + (Vector3.up * h);

                    // Set boss position
                    BossController.instance.MoveTowards(pos);

                    time += Time.fixedDeltaTime;
                    yield return new WaitForFixedUpdate();
                }

                _commandIdEventData.commandId = (int)BossWeaponEffect_Bread.UpdateType.BeginSlap;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);

                // The drop has already used dropTime, so only the difference is waited here.
                float groundedTime = _GetSecondaryAttackTime(secondaryAttackGroundedTime);
                yield return new WaitForSeconds(groundedTime - dropTime);

                _commandIdEventData.commandId = (int)BossWeaponEffect_Bread.UpdateType.EndSlap;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);

                // Enable hit box
                _avatar.AvatarState.ToggleColliders(true);

                // Reset boss movement
                BossController.instance.MyRigidbody.velocity = Vector3.zero;

                // Waits out the rest of the total after the grounded point.
                yield return new WaitForSeconds(_GetSecondaryAttackTime(secondaryAttackTotalTime) - groundedTime);
            }
            else
            {
                yield return new WaitForSeconds(_GetSecondaryAttackTime(secondaryAttackTotalTime));
            }

            // End attack
            StopAction((int)WeaponAction.SecondaryAttack);
        }

        /// <summary>
        /// The local boss jumps, waits for the drop input or the rage timeout, and moves itself to
        /// _targetPos. Other clients only play the matching animations and sprite, then wait the
        /// full drop time.
        /// </summary>
        protected override IEnumerator _SpecialAttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttack, BoolEventData.c_True);

            if (_avatar.IsLocalPlayer)
            {
                // Reset jump trigger
                _specialPrimaryTrigger = false;

                if (BossController.instance)
                {
                    RotationRoot = false;
                    BossController.instance.groundRaycheck = false;
                }

                // The jump wait uses specialAttackJumpTime directly, without a time helper.
                yield return new WaitForSeconds(specialAttackJumpTime);

                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_True);

                // Allow the primary attack button to trigger the drop
                TogglePrimaryTriggerListener(true);
                // After _config.rageTimer the callback calls BossController's
                // SpecialAttackPrimaryTrigger, so the drop happens even without player input.
                ToggleRageCounter(true, _config.rageTimer, () =>
                {
                    BossController.instance.SpecialAttackPrimaryTrigger();
                });

                if (BossController.instance)
                {
                    RotationRoot = false;
                }

                // Wait to trigger the drop
                while (!_specialPrimaryTrigger)
                {
                    // Polls every frame until PlayAction sets the flag.
                    yield return null;
                }

                // Once triggered, rage points are spent, the loop animation stops, and both the
                // input listener and the rage counter are switched off.
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.ConsumeRagepoints, id, null);
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_False);
                TogglePrimaryTriggerListener(false);
                ToggleRageCounter(false, 0f);

                // Trigger drop animation
                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackTrigger, BoolEventData.c_True);

                // Show drop sprite at target boss position
                if (_specialAttackSprite)
                {
                    _specialAttackSprite.transform.position = _targetPos;
                    // WithY(0) flattens the direction, so the sprite only yaws toward the target
                    // from the weapon's position.
                    _specialAttackSprite.transform.rotation = Quaternion.LookRotation((_targetPos - transform.position).WithY(0).normalized);
                    _specialAttackSprite.SetActive(true);
                }

                RotationRoot     = true;

                BossController.instance.snapControllerGizmo = false;

                Vector3 initialPos = BossController.instance.transform.position;
                // Vector3 is a struct, so this copy keeps the lerp end fixed even if _targetPos
                // changes mid-drop.
                Vector3 targetPos = _targetPos;

                Quaternion initialRotation = BossController.instance.transform.rotation;
                Quaternion targetRotation = Quaternion.LookRotation((_targetPos - transform.position).WithY(0).normalized);

                float time = 0f;
                // t runs from 0 up to just below 1, so the final MoveTowards after the loop lands
                // exactly on the target. Rotation is lerped toward a flattened facing of the
                // target.
                while (time < specialAttackGroundedTime)
                {
                    float t = time / specialAttackGroundedTime;
                    BossController.instance.MoveTowards(Vector3.Lerp(initialPos, targetPos, t));
                    BossController.instance.MyRigidbody.MoveRotation(Quaternion.Lerp(initialRotation, targetRotation, t));

                    time += Time.deltaTime;

                    yield return new WaitForFixedUpdate();
                }

                // final position
                BossController.instance.MoveTowards(targetPos);

                // Reset boss movement
                BossController.instance.MyRigidbody.velocity = Vector3.zero;
                // Puts back the ground raycheck and the snap gizmo, and clears spin, once the boss
                // has landed.
                BossController.instance.groundRaycheck = true;

                BossController.instance.snapControllerGizmo = true;
                BossController.instance.MyRigidbody.angularVelocity = Vector3.zero;

                // The rest of the drop time, 0.1 s with the defaults.
                yield return new WaitForSeconds(specialAttackTotalDropTime - specialAttackGroundedTime);
            }
            else
            {
                // Reset jump trigger
                _specialPrimaryTrigger = false;

                float time = 0f;
                // Waits up to the jump time, or until the trigger arrives from the local boss.
                while (!_specialPrimaryTrigger && time < specialAttackJumpTime)
                {
                    time += Time.deltaTime;

                    yield return null;
                }

                // Wait for local to trigger drop
                if (!_specialPrimaryTrigger)
                {
                    // If the trigger came late, the loop animation plays until it arrives,
                    // matching the local boss's hover.
                    _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_True);
                    while (!_specialPrimaryTrigger)
                    {
                        yield return null;
                    }
                    _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_False);
                }

                if (_specialAttackSprite)
                {
                    _specialAttackSprite.transform.position = _targetPos;
                    _specialAttackSprite.transform.rotation = Quaternion.LookRotation((_targetPos - transform.position).WithY(0).normalized);
                    _specialAttackSprite.SetActive(true);
                }

                _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.SpecialAttackTrigger, BoolEventData.c_True);

                // No movement is done here, so the whole drop time is waited.
                yield return new WaitForSeconds(specialAttackTotalDropTime);
            }

            // End attack
            StopAction((int)WeaponAction.SpecialAttack);
        }
        #endregion // Attack routines
    }
}
