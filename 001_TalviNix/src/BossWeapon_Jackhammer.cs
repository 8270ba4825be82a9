/*
 * Runs a boss weapon with three attacks: a ranged strike along a path, a melee cone swing, and a
 * special drifting charge. On the local player, each attack coroutine turns the boss toward
 * _targetPos and sends a telegraph payload. Later, animator "Hit" events send hit payloads through
 * TriggerItemEvent. Remote copies only play the animations and wait out the same phases on timers.
 * ItemEffectEventHandler turns the telegraph events relayed back by the effect into pooled ground
 * sprites. PlayAction roots the controller, and StopAction, which every routine calls at its end,
 * releases it again.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
  public class BossWeapon_Jackhammer : BossWeapon
  {
    /// <summary>
    /// Telegraph kinds sent in ids[0] and relayed back by the effect as event 100.
    /// </summary>
    private enum TelegraphCommands { Cone, Jackhammer }

    /// <summary>
    /// Scales attackTotalTime through the base class helper, which _AttackRoutine also uses to size
    /// its turn and wait phases.
    /// </summary>
    public override float PrimaryAttackTime
    {
      get { return _GetPrimaryAttackTime(attackTotalTime); }
    }

    /// <summary>
    /// Scales secondaryAttackTotalTime the same way _SecondaryAttackRoutine sizes its phases.
    /// </summary>
    public override float SecondaryAttackTime
    {
      get { return _GetSecondaryAttackTime(secondaryAttackTotalTime); }
    }

    public override float AttackSpeed
    {
      get { return base.AttackSpeed; }
      // Only the local player pushes a result into the controller: speedMultiplier is the inverse
      // of the reach time for one unit. At attack speed 2 the reach time is 1 + 1.2 × (0.5 − 1) =
      // 0.4, giving a multiplier of 2.5; at attack speed 1 the multiplier stays 1.
      set
      {
        base.AttackSpeed = value;
        if (_avatar.IsLocalPlayer)
        {
          BossController.instance.speedMultiplier = 1.0f / _GetDistanceReachTime(1.0f);
        }
      }
    }

    /// <summary>
    /// Weight for the lerp in _GetDistanceReachTime; any value above 1 extrapolates past plain
    /// attackTime / _attackSpeed.
    /// </summary>
    public float movementSpeedSlowWeight = 1.2f;

    /// <summary>
    /// Share of attackTotalTime spent turning toward the target; after the turn, _AttackRoutine
    /// waits attackTotalTime minus this value.
    /// </summary>
    public float attackTurnTime = 0.4f;
    public float attackTotalTime = 1.6f;
    
    [Header("Primary Attack")]
    public Transform attackFxPos;
    public GameFxAssetReference ranged;
    public GameFxAssetReference rangedHit;
    public GameFxAssetReference rangedHitGround;
    /// <summary>
    /// Telegraph sprite pools: pathSpritePool serves the Jackhammer telegraph and meleeSpritePool
    /// serves the Cone telegraph.
    /// </summary>
    public ObjectPool pathSpritePool;
    public ObjectPool meleeSpritePool;

    [Header("Secondary Attack")]
    public float secondaryAttackTotalTime = 1.6f;
    /// <summary>
    /// Copied into the melee hit payload's data[0] only once, in Setup, so later changes to this
    /// field do not reach the payload.
    /// </summary>
    public float secondaryAttackHitTime = 0.7f;
    public float secondaryAttackTurnTime = 0.3f;
    public GameFxAssetReference melee;
    public GameFxAssetReference upgradedMelee;

    [Header("Special Attack")]
    public float specialEnterAnimTime = 0.2f;
    public float specialTouchdownAnimTime = 0.2f;
    public float specialExitAnimTime = 0.5f;
    /// <summary>
    /// Played at touchdown, then stopped when the drift ends and again in StopAction for the
    /// special attack.
    /// </summary>
    public GameFx[] groundedFx;

    [Header("Feedback")]
    public CurveSet secondaryAttackVibration;
    public CurveSet secondaryAttackShake;
    public CurveSet specialAttackVibration;
    public CurveSet specialAttackShake;

    protected Coroutine _attackPathRoutine;
    protected Coroutine _specialPathRoutine;

    /// <summary>
    /// Handle of the playing melee fx, stored on "StartFx" and used to stop it on "StopFx" or when
    /// the secondary attack stops.
    /// </summary>
    protected int _meleeFxId;

    /// <summary>
    /// Fire point and flattened unit direction, fixed when the local primary attack starts, so the
    /// ranged hit payload matches the telegraph even if attackFxPos moves during the animation.
    /// </summary>
    private Vector3 _rangedFirePosition;
    private Vector3 _rangedFireDirection;
    /// <summary>
    /// The constructor arguments size the payload's ids and data: melee hit carries no id, and hit
    /// time and upgrade flag; ranged hit its flight and hit fx ids, and position, direction and
    /// upgrade flag; telegraph its kind, and position and yaw.
    /// </summary>
    private AvatarItem.EffectParamsEventData _meleeHitEventData = new AvatarItem.EffectParamsEventData(0, 2);
    private AvatarItem.EffectParamsEventData _rangedHitEventData = new AvatarItem.EffectParamsEventData(2, 7);
    private AvatarItem.EffectParamsEventData _attackTelegraphEventData = new AvatarItem.EffectParamsEventData(1, 4);
    /// <summary>
    /// Jackhammer tuning from the match parameters. It stays null when parameters.name is empty,
    /// and the `as` cast yields null for any other params type; both branches of the special attack
    /// read it.
    /// </summary>
    private BossWeaponParams_Jackhammer _config;

    public override void Setup(Avatar avatar)
    {
      base.Setup(avatar);
      if (!string.IsNullOrEmpty(parameters.name)) 
        _config = MatchMode.Parameters.GetBossWeapon(parameters.name) as BossWeaponParams_Jackhammer;
      // Only the constant parts of each payload are written here; the per-attack fields are filled
      // just before each send.
      _meleeHitEventData.commandId = (int) BossWeaponEffect_Jackhammer.UpdateType.MeleeAttackHit;
      _meleeHitEventData.data[0] = secondaryAttackHitTime;
      _rangedHitEventData.commandId = (int) BossWeaponEffect_Jackhammer.UpdateType.RangedAttackHit;
      _rangedHitEventData.ids[0] = (ushort) ranged;
      _rangedHitEventData.ids[1] = (ushort) rangedHit;
      _attackTelegraphEventData.commandId = (int) BossWeaponEffect_Jackhammer.UpdateType.AttackTelegraph;
    }

    public override void PlayAction(int actionId)
    {
      WeaponAction action = (WeaponAction) actionId;
      // Unavailable actions are dropped before the base class sees them.
      if (!IsWeaponAvailable(action))
        return;
      base.PlayAction(actionId);
      switch (action)
      {
        case WeaponAction.Attack:
        {
          // Rooting both movement and rotation leaves turning to the attack routine, which rotates
          // the boss itself until StopAction releases the roots.
          if (_avatar.IsLocalPlayer)
          {
            MovementRoot = true;
            RotationRoot = true;
          }
          break;
        }
        case WeaponAction.SecondaryAttack:
        {
          if (_avatar.IsLocalPlayer)
          {
            MovementRoot = true;
            RotationRoot = true;
          }
          break;
        }
        case WeaponAction.SpecialAttackPrimaryTrigger:
        {
          // Set on every copy; both branches of _SpecialAttackRoutine keep waiting until this flag
          // turns true.
          _specialPrimaryTrigger = true;
          break;
        }
      }
    }

    public override void StopAction(int actionId)
    {
      // Stopping an action that is not playing does nothing, so a routine's closing StopAction
      // after an earlier stop releases nothing twice.
      if (!IsActionPlaying(actionId))
        return;
      base.StopAction(actionId);
      switch ((WeaponAction) actionId)
      {
        case WeaponAction.Attack:
        {
          if (_avatar.IsLocalPlayer)
          {
            MovementRoot = false;
            RotationRoot = false;
          }
          break;
        }
        case WeaponAction.SecondaryAttack:
        {
          if (_avatar.IsLocalPlayer)
          {
            MovementRoot = false;
            RotationRoot = false;
            // Ends the melee fx if the swing stops before its "StopFx" animator event.
            GameManagers.Fx.Stop(FxTarget.Local, _meleeFxId);
          }
          break;
        }
        case WeaponAction.SpecialAttack:
        {
          // Grounded fx stop on every copy, which covers a special attack cut short before its
          // drift ends.
          foreach (GameFx gameFx in groundedFx) 
            gameFx.StopFx();
          if (_avatar.IsLocalPlayer)
          {
            // Restores gizmo snapping and colliders, which the drift and touchdown switched off.
            MovementRoot = false;
            BossController.instance.snapControllerGizmo = true;
            BossController.instance.RefreshConfigValue(true);
            _avatar.AvatarState.ToggleColliders(true);
          }
          break;
        }
      }
    }

    public override void OnAnimatorEvent(string name)
    {
      base.OnAnimatorEvent(name);
      switch (name)
      {
        case "Hit":
        {
          // The secondary and primary checks run independently, each only while its own action is
          // playing.
          if (IsActionPlaying((int) WeaponAction.SecondaryAttack))
          {
            if (_avatar.IsLocalPlayer)
            {
              // The upgrade flag is read at the moment of impact, not when the swing began.
              _meleeHitEventData.data[1] = IsUpgraded ? 1 : 0;
              _avatar.TriggerItemEvent((int) ItemEvent.EffectCommandParams, id, _meleeHitEventData);
            }
            if (secondaryAttackShake != null && GameCamera.instance)
              GameCamera.instance.Shake(secondaryAttackShake.GetCurve(CurveType.Shake));
            if (secondaryAttackVibration != null && _inputFeedback)
              _inputFeedback.PlayVibrationCurve(secondaryAttackVibration.GetCurve(CurveType.Vibration));
          }
          if (IsActionPlaying((int) WeaponAction.Attack))
          {
            // The local boss uses the point captured at attack start, matching its telegraph;
            // remote copies have no captured point and use attackFxPos as it is now.
            var point =  _avatar.IsLocalPlayer ? _rangedFirePosition : attackFxPos.position;
            // Ground impact fx plays locally on every copy; only the local boss sends the hit
            // payload.
            if (rangedHitGround != null)
              GameManagers.Fx.Play(FxTarget.Local, (int) rangedHitGround, new GameFxManager.PlayFxData(_avatar.AvatarState.Id, point), out _, transform);
            if (_avatar.IsLocalPlayer)
            {
              _rangedHitEventData.ids[0] = (ushort) ranged;
              _rangedHitEventData.ids[1] = (ushort) rangedHit;
              // Point and direction are sent as separate components, followed by the upgrade flag
              // as 1 or 0.
              _rangedHitEventData.data[0] = point.x;
              _rangedHitEventData.data[1] = point.y;
              _rangedHitEventData.data[2] = point.z;
              _rangedHitEventData.data[3] = _rangedFireDirection.x;
              _rangedHitEventData.data[4] = _rangedFireDirection.y;
              _rangedHitEventData.data[5] = _rangedFireDirection.z;
              _rangedHitEventData.data[6] = IsUpgraded ? 1 : 0;
              _avatar.TriggerItemEvent((int) ItemEvent.EffectCommandParams, id, _rangedHitEventData);
            }
          }
          break;
        }
        case "StartFx":
        {
          // Chooses the upgraded melee fx when IsUpgraded, attaches it to the root bone, and keeps
          // its id in _meleeFxId for later stopping.
          if (IsActionPlaying((int) WeaponAction.SecondaryAttack))
            GameManagers.Fx.Play(FxTarget.Local, (int) (IsUpgraded ? upgradedMelee : melee), new GameFxManager.PlayFxData(_avatar.AvatarState.Id, transform.position, transform.forward), out _meleeFxId, _avatar.Geometry.rootBone);
          break;
        }
        case "StopFx":
        {
          if (IsActionPlaying((int) WeaponAction.SecondaryAttack))
            GameManagers.Fx.Stop(FxTarget.Local, _meleeFxId);
          break;
        }
      }
    }
    
    public override void ItemEffectEventHandler(int effectEvent, IEventData data)
    {
      base.ItemEffectEventHandler(effectEvent, data);
      // Payloads of any other type are ignored once the base handler has run.
      if (!(data is AvatarItemEffect.EventData eventData))
        return;
      switch (effectEvent)
      {
        case BossWeaponEffect.c_ItemEffectEvent_DamageTelegraph:
        {
          Transform sprite = null;
          // An unknown telegraph kind leaves sprite null, so nothing is placed.
          switch (eventData.ids[0])
          {
            case (int) TelegraphCommands.Cone:
            {
              sprite = meleeSpritePool.Get<Transform>();
              break;
            }
            case (int) TelegraphCommands.Jackhammer:
            {
              sprite = pathSpritePool.Get<Transform>();
              break;
            }
          }
          if (sprite)
          {
            // Position and yaw come from data[0..3] in the order the attack routines wrote them;
            // the sprite is enabled only after placement, so it never appears at its pooled
            // position.
            sprite.transform.position = new Vector3(eventData.data[0], eventData.data[1], eventData.data[2]);
            sprite.rotation = Quaternion.Euler(0.0f, eventData.data[3], 0.0f);
            sprite.gameObject.SetActive(true);
          }
          break;
        }
      }
    }

    protected override IEnumerator _AttackRoutine()
    {
      // The animation trigger fires on every copy; only the local branch turns the boss and sends
      // payloads.
      _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.Attack, BoolEventData.c_True);
      if (_avatar.IsLocalPlayer)
      {
        Quaternion initialRotation = BossController.instance.transform.rotation;
        // Flattening the target to the controller's height keeps the facing direction horizontal,
        // so the fire direction and the telegraph yaw ignore height differences.
        Vector3 facingDirection = (_targetPos.WithY(BossController.instance.transform.position.y) - BossController.instance.transform.position);
        Quaternion targetRotation = Quaternion.LookRotation(facingDirection);

        //Telegraphs/VFX/FX
        _rangedFirePosition = attackFxPos.position;
        _rangedFireDirection = facingDirection.normalized;
        _attackTelegraphEventData.ids[0] = (int) TelegraphCommands.Jackhammer;
        _attackTelegraphEventData.data[0] = _rangedFirePosition.x;
        _attackTelegraphEventData.data[1] = _rangedFirePosition.y;
        _attackTelegraphEventData.data[2] = _rangedFirePosition.z;
        _attackTelegraphEventData.data[3] = targetRotation.eulerAngles.y;
        _avatar.TriggerItemEvent((int)ItemEvent.EffectCommandParams, id, _attackTelegraphEventData);

        float time = 0.0f;
        float attkTurnTime = _GetPrimaryAttackTime(attackTurnTime);
        // t runs from 0 toward 1 across the scaled turn time; the loop exits before t reaches 1,
        // so the exact target rotation is applied afterwards.
        while (time < attkTurnTime)
        {
          var t = time / attkTurnTime;
          BossController.instance.Rotate(Quaternion.Slerp(initialRotation, targetRotation, t));
          time += Time.deltaTime;
          yield return null;
        }
        BossController.instance.Rotate(targetRotation);
        // The rest of the attack is the total minus the turn, scaled by the same helper; remote
        // copies instead wait the whole scaled attackTotalTime.
        yield return new WaitForSeconds(_GetPrimaryAttackTime(attackTotalTime - attackTurnTime));
      }
      else
        yield return new WaitForSeconds(_GetPrimaryAttackTime(attackTotalTime));
      // Both branches end here, and the guard in StopAction ignores this call if the attack was
      // already stopped.
      StopAction((int) WeaponAction.Attack);
    }

    protected override IEnumerator _SecondaryAttackRoutine()
    {
      _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.SecondaryAttack, BoolEventData.c_True);
      if (_avatar.IsLocalPlayer)
      {
        Quaternion initialRotation = BossController.instance.transform.rotation;
        // The target is flattened to the weapon's height so the boss turns only around the vertical
        // axis.
        Quaternion targetRotation = Quaternion.LookRotation(_targetPos.WithY(transform.position.y) - transform.position);

        //Telegraphs/VFX/FX
        _attackTelegraphEventData.ids[0] = (int) TelegraphCommands.Cone;
        // The cone telegraph sits at the weapon's own position rather than at a captured fire
        // point.
        _attackTelegraphEventData.data[0] = transform.position.x;
        _attackTelegraphEventData.data[1] = transform.position.y;
        _attackTelegraphEventData.data[2] = transform.position.z;
        _attackTelegraphEventData.data[3] = targetRotation.eulerAngles.y;
        _avatar.TriggerItemEvent((int)ItemEvent.EffectCommandParams, id, _attackTelegraphEventData);

        float time = 0.0f;
        float secTurnTimeSlowed = _GetSecondaryAttackTime(secondaryAttackTurnTime);
        while (time < secTurnTimeSlowed)
        {
          var t = time / secTurnTimeSlowed;
          // Unlike the primary attack, this turn goes through the controller's rigidbody with
          // MoveRotation rather than BossController.Rotate.
          BossController.instance.MyRigidbody.MoveRotation(Quaternion.Slerp(initialRotation, targetRotation, t));
          time += Time.deltaTime;
          yield return null;
        }
        BossController.instance.MyRigidbody.MoveRotation(targetRotation);
        yield return new WaitForSeconds(_GetSecondaryAttackTime(secondaryAttackTotalTime - secondaryAttackTurnTime));
      }
      else
        yield return new WaitForSeconds(_GetSecondaryAttackTime(secondaryAttackTotalTime));
      StopAction((int) WeaponAction.SecondaryAttack);
    }

    protected override IEnumerator _SpecialAttackRoutine()
    {
      _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.SpecialAttack, BoolEventData.c_True);
      if (_avatar.IsLocalPlayer)
      {
        MovementRoot = true;

        // The flag is cleared before the listener is enabled, so only a trigger arriving after
        // this point ends the wait.
        _specialPrimaryTrigger = false;
        TogglePrimaryTriggerListener(true);
        // The rage counter runs for _config.specialTimer with a callback that calls the
        // controller's SpecialAttackPrimaryTrigger.
        ToggleRageCounter(true, _config.specialTimer, ()=>{ BossController.instance.SpecialAttackPrimaryTrigger();});

        float time = 0.0f;
        // The first loop waits at most specialEnterAnimTime or until the trigger, and the second
        // waits without limit, so together they block until the flag is set.
        while (time < specialEnterAnimTime)
        {
          if (_specialPrimaryTrigger)
            break;
          time += Time.deltaTime;
          yield return null;
        }
        while(!_specialPrimaryTrigger)
          yield return null;
        
        ToggleRageCounter(false, 0f, null);
        TogglePrimaryTriggerListener(false);

        _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.SpecialAttackTrigger, BoolEventData.c_True);
        // Colliders stay off through touchdown and drift until StopAction turns them back on.
        _avatar.AvatarState.ToggleColliders(false);
        yield return new WaitForSeconds(specialTouchdownAnimTime);
        if (_inputFeedback && specialAttackVibration != null)
          _inputFeedback.PlayVibrationCurve(specialAttackVibration.GetCurve(CurveType.Vibration));
        if (GameCamera.instance && specialAttackShake != null)
          GameCamera.instance.Shake(specialAttackShake.GetCurve(CurveType.Shake));
        foreach (GameFx gameFx in groundedFx) 
          gameFx.PlayFx();
        //Activate effect on remote players
        _avatar.TriggerItemEvent((int) ItemEvent.ConsumeRagepoints, id, AvatarItem.EffectParamsEventData.c_Empty);

        // _commandIdEventData is shared by the start and end commands, so its id is overwritten
        // before each send.
        _commandIdEventData.commandId = (int) BossWeaponEffect_Jackhammer.UpdateType.SpecialAttackStart;
        _avatar.TriggerItemEvent((int) ItemEvent.EffectCommandId, id, _commandIdEventData);
        _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_True);
        MovementRoot = true;
        BossController.instance.snapControllerGizmo = false;
        BossController.instance.turnLerpSpeed = _config.specialTurnSpeed;
        BossWeaponParams_Jackhammer config = _config;
        // time counts fixed steps, since each pass adds Time.fixedDeltaTime and yields
        // WaitForFixedUpdate.
        time = 0.0f;
        float lerpTime = config.specialTime;
        float velocity = config.specialVelocity;
        float initialVelocity = BossController.instance.followTargetSpeed;
        Vector3 speed = Vector3.zero;
        while (time < lerpTime)
        {
          var facing = BossController.instance.transform.forward;
          // Speed moves toward facing × velocity by at most (specialBreaking + specialAcceleration
          // × |cos θ|) × fixed dt per step, θ being the angle between facing and current speed.
          // With breaking 2, acceleration 10, θ 60° and dt 0.02, that is (2 + 5) × 0.02 = 0.14, so
          // sideways motion changes only by the breaking term.
          speed = Vector3.MoveTowards(speed, facing * velocity, (_config.specialBreaking + _config.specialAcceleration * Mathf.Abs(Mathf.Cos(Vector3.Angle(facing, speed) * Mathf.Deg2Rad))) * Time.fixedDeltaTime);
          BossController.instance.MoveVelocity(speed);
          // Turn speed follows driftTurnRateCurve at the ratio of current speed to the current
          // target velocity.
          BossController.instance.turnLerpSpeed = _config.driftTurnRateCurve.Evaluate(speed.magnitude / velocity) * _config.specialTurnSpeed;
          // During the last specialVelocitySlowdownTime seconds, the curve scales velocity by
          // normalized progress: with specialTime 3 and slowdown 1, time 2.5 evaluates the curve
          // at 0.5.
          if (time > lerpTime - config.specialVelocitySlowdownTime)
          {
            float velocityWeight = config.specialVelocitySlowdownCurve.Evaluate((time - (lerpTime - config.specialVelocitySlowdownTime)) / config.specialVelocitySlowdownTime);
            velocity = config.specialVelocity * velocityWeight;
          }
          // followTargetSpeed tracks velocity on each step and gets its entry value back after the
          // loop.
          BossController.instance.followTargetSpeed = velocity;
          time += Time.fixedDeltaTime;
          yield return new WaitForFixedUpdate();
        }
        _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_False);
        BossController.instance.followTargetSpeed = initialVelocity;
        MovementRoot = false;
        BossController.instance.snapControllerGizmo = true;
        foreach (GameFx gameFx in groundedFx) 
          gameFx.StopFx();
        // The rage animation state is set from IsRaging once the drift ends.
        if (_avatar.AvatarState.IsRaging)
          _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.Rage, BoolEventData.c_True);
        else
          _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.Rage, BoolEventData.c_False);
        _commandIdEventData.commandId = (int) BossWeaponEffect_Jackhammer.UpdateType.SpecialAttackEnd;
        _avatar.TriggerItemEvent((int) ItemEvent.EffectCommandId, id, _commandIdEventData);
        yield return new WaitForSeconds(specialExitAnimTime);
      }
      else
      {
        // Remote copies clear the flag and wait the same way; their trigger comes only from
        // PlayAction with SpecialAttackPrimaryTrigger.
        _specialPrimaryTrigger = false;
        float time = 0.0f;
        while (time < specialEnterAnimTime)
        {
          if (_specialPrimaryTrigger)
            break;
          time += Time.deltaTime;
          yield return null;
        }
        while (!_specialPrimaryTrigger)
          yield return null;

        _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.SpecialAttackTrigger, BoolEventData.c_True);
        yield return new WaitForSeconds(specialTouchdownAnimTime);
        _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_True);
        foreach (GameFx gameFx in groundedFx) 
          gameFx.PlayFx();
        // The drift is a plain wait of _config.specialTime, so remote copies read _config too.
        yield return new WaitForSeconds(_config.specialTime);
        _avatar.TriggerAnimationEvent((int) BossGeometry.AnimationEvent.SpecialAttackLoop, BoolEventData.c_False);
        foreach (GameFx gameFx in groundedFx) 
          gameFx.StopFx();
        yield return new WaitForSeconds(specialExitAnimTime);
      }
      StopAction((int) WeaponAction.SpecialAttack);
    }

    /// <summary>
    /// Restarts source with clip and the loop setting, stopping whatever it was playing; does
    /// nothing when either the source or the clip is missing.
    /// </summary>
    protected void PlaySound(AudioSource source, AudioClip clip, bool loop)
    {
      if (source && clip)
      {
        if (source.isPlaying)
          source.Stop();
        source.loop = loop;
        source.clip = clip;
        source.Play();
      }
    }

    protected float _GetDistanceReachTime(float attackTime)
    {
      // Returns attackTime + movementSpeedSlowWeight × (attackTime / _attackSpeed − attackTime);
      // LerpUnclamped lets the weight go past 1.
      return Mathf.LerpUnclamped(attackTime, attackTime / _attackSpeed, movementSpeedSlowWeight);
    }
  }
}
