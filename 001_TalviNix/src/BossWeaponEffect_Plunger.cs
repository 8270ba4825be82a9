/*
 * Plays the plunger boss weapon's hits on every client by turning command messages into
 * short-lived damage volumes and a whirlwind pull effect. Setup reads the weapon parameters once,
 * configures every damage area's damage, rage and hero-throwing settings, and records the melee
 * and ranged collider sizes that GetDistanceToDamage later uses for range checks.
 * EffectCommandHandler decodes each command's float payload. It either starts an _AttackHitRoutine
 * that parks a damage area at a world position for a fixed time, or drives the whirlwind: start
 * enables a trigger that collects heroes and applies a modifier, spin reapplies it, and end
 * removes it and later raises RageAbilityEnd. Setup must run before any command, since the
 * handlers rely on _config, _modifierId and the configured areas.
 */
#pragma warning disable 0414
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

//This is the effect that is seen by everyone in the scene.
/// <summary>
/// Handles the boss Weapon effect for all clients
/// </summary>
namespace TalviNix
{
    /// <summary>
    /// Derives from BossWeaponEffect and uses its _ownerState, _attackEventData, _actionData and
    /// SendEffectEvent.
    /// </summary>
    public class BossWeaponEffect_Plunger : BossWeaponEffect
    {
        /// <summary>
        /// Hides the base enum. The handler casts the incoming commandId straight to this type, so
        /// the implicit values 0 to 7 follow declaration order, and reordering members changes
        /// which command each number means.
        /// </summary>
        new public enum UpdateType
        {
            
            MeleeAttackHit,
            RangedAttackHit,
            SpecialAttackHit,
            WhirlwindStart,
            WhirlwindEnd,
            WhirlwindSpin,
            Update,
            AttackTelegraph
        }


        /// <summary>
        /// Besides dealing melee damage, this area supplies the CapsuleCollider whose size Setup
        /// turns into the secondary-attack bounds.
        /// </summary>
        public GameObject meleeDmgArea;

        [Header("Melee Attack")]        
        public float meleeAttackDuration = 0.3f;

        /// <summary>
        /// The three upgraded melee volumes are picked by the upgraded melee types, and each has
        /// its own coroutine handle, so they can overlap with the regular hit.
        /// </summary>
        [Header("Upgraded Melee Attack")]
        public GameObject upgradedMeleeDmgArea_0;
        public GameObject upgradedMeleeDmgArea_1;
        public GameObject upgradedMeleeDmgArea_2;

        /// <summary>
        /// The regular area's SphereCollider radius becomes the primary-attack reach. The upgraded
        /// area is used when a ranged command carries id 1.
        /// </summary>
        [Header("Ranged Attack")]
        public GameObject rangedDmgArea;
        public GameObject upgradedRangedDmgArea;
        public float rangedAttackDuration = 0.3f;
       
        /// <summary>
        /// specialDmgCollider gets its radius from rageRadius, or from upgradedRageRadius after an
        /// Update command.
        /// </summary>
        [Header("Special Attack")]
        public GameObject specialDmgArea;
        public SphereCollider specialDmgCollider;
        public float specialAttackDuration = 0.45f;
        /// <summary>
        /// The trigger stays off until WhirlwindStart. whirlwindCollider takes suckRadius,
        /// whirlwindMask filters which layers can be caught, and modifierParams names the modifier
        /// applied to caught heroes.
        /// </summary>
        [Header("Special Whirlwind")]
        public TriggerRelay whirlwindTrigger;
        public SphereCollider whirlwindCollider;
        public LayerMask whirlwindMask;
        public Assets.DataAssetReference modifierParams;

        /// <summary>
        /// There is one handle per damage area, so a repeated hit of the same kind stops the
        /// previous routine before restarting, while hits of other kinds keep running.
        /// </summary>
        protected Coroutine _meleeAttackRoutine;
        protected Coroutine _upgradedMeleeAttack0Routine;
        protected Coroutine _upgradedMeleeAttack1Routine;
        protected Coroutine _upgradedMeleeAttack2Routine;
        protected Coroutine _rangedAttackRoutine;
        protected Coroutine _upgradedRangedAttackRoutine;
        protected Coroutine _specialAttackRoutine;

        protected BossWeaponParams_Plunger _config;
        private Transform _transform;
        /// <summary>
        /// Melee footprint in the weapon's local frame: Rect x is the local right axis and Rect y
        /// is the local forward axis, filled in Setup from the capsule.
        /// </summary>
        private Rect _secondaryDamageBounds;
        /// <summary>
        /// Radius of the regular ranged sphere, read once in Setup.
        /// </summary>
        private float _primaryDamageRadius;
        /// <summary>
        /// Stays -1 until Setup looks up the modifier by name.
        /// </summary>
        protected int _modifierId = -1;
        protected Vector3 _whirlwindCentre = Vector3.zero;

        /// <summary>
        /// Heroes caught by the current whirlwind. Each appears once, and the list is emptied at
        /// WhirlwindEnd after their modifiers are removed.
        /// </summary>
        protected List<HeroAvatarState> _whirlwindTargets = new List<HeroAvatarState>();

        /// <summary>
        /// Runs base setup first so that _ownerState exists for SetupDmgArea, then looks up the
        /// modifier id and this weapon's parameters by key. The int casts truncate damage and rage
        /// values, so 12.9 becomes 12.
        /// </summary>
        public override void Setup( AvatarState owner, int itemId, string paramsKey )
        {
            base.Setup( owner, itemId, paramsKey );

            MatchMode.Parameters.GetModifier( modifierParams.name, out _modifierId );

            _config = MatchMode.Parameters.GetBossWeapon( paramsKey ) as BossWeaponParams_Plunger;

            SetupDmgArea( meleeDmgArea, (int)_config.meleeAttackDamage, (int)_config.meleeAttackRage, _config.meleeMegaDamage, true );
            SetupDmgArea( upgradedMeleeDmgArea_0, (int)_config.upgradedMeleeAttackDamage, (int)_config.upgradedMeleeAttackRage, _config.upgradedMeleeMegaDamage, true );
            SetupDmgArea( upgradedMeleeDmgArea_1, (int)_config.upgradedMeleeAttackDamage, (int)_config.upgradedMeleeAttackRage, _config.upgradedMeleeMegaDamage, true );
            SetupDmgArea( upgradedMeleeDmgArea_2, (int)_config.upgradedMeleeAttackDamage, (int)_config.upgradedMeleeAttackRage, _config.upgradedMeleeMegaDamage, true );
            
            //store melee args for later
            CapsuleCollider colliderCap = meleeDmgArea.GetComponent<CapsuleCollider>();
            // The capsule axis runs along local z. With radius 1, height 4 and center z 2, the
            // bounds become x -0.5..0.5 and z 0..4. Without a capsule, the rect keeps its default
            // zero size.
            if(colliderCap)
            {
                _secondaryDamageBounds.xMin = -colliderCap.radius / 2.0f;
                _secondaryDamageBounds.xMax = colliderCap.radius / 2.0f;
                _secondaryDamageBounds.yMin = colliderCap.center.z - colliderCap.height / 2.0f;
                _secondaryDamageBounds.yMax = colliderCap.center.z + colliderCap.height / 2.0f;
            }

            SetupDmgArea( rangedDmgArea, (int)_config.rangedAttackDamage, (int)_config.rangedAttackRage, _config.rangedMegaDamage, true );
            SetupDmgArea( upgradedRangedDmgArea, (int)_config.upgradedRangedAttackDamage, (int)_config.upgradedRangedAttackRage, _config.upgradedRangedMegaDamage, true );
            // The ranged area needs a SphereCollider, or reading its radius throws. The radius is
            // taken from the regular area only.
            SphereCollider collider = rangedDmgArea.GetComponent<SphereCollider>();
            _primaryDamageRadius = collider.radius;

            // A rage value of 0 means the special area deals damage but gives no rage.
            SetupDmgArea( specialDmgArea, (int)_config.rageDamage, 0, _config.rageMegaDamage, false );
            specialDmgCollider.radius = _config.rageRadius;

            // The whirlwind starts hidden, and only WhirlwindStart turns it on.
            whirlwindTrigger.gameObject.SetActive( false );
            whirlwindCollider.radius = _config.suckRadius;

            // Cached for the projections in GetDistanceToDamage.
            _transform = transform;
        }

        /// <summary>
        /// Gives every DamageArea under the object the owner's ids and team plus the given damage,
        /// rage and throwHeroes values, hooks the damage callbacks, then hides the object so it
        /// only appears during an _AttackHitRoutine.
        /// </summary>
        private void SetupDmgArea( GameObject dmgAreaObj, int dmg, int rage, bool megaDamage, bool rageGain )
        {
            DamageArea[] dmgAreas = dmgAreaObj.GetComponentsInChildren<DamageArea>();
            for( int d = 0; d < dmgAreas.Length; ++d )
            {
                DamageArea dmgArea = dmgAreas[d];
                dmgArea.Owner = _ownerState.player.Id;
                dmgArea.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
                dmgArea.OwnerAvatarState = _ownerState;
                dmgArea.damage = dmg;
                dmgArea.rage = rage;
                dmgArea.throwHeroes = megaDamage;
                // OnMeleeDamage is attached to every area set up here, ranged and special ones
                // included, not only the melee areas.
                dmgArea.DamageEvent += OnDamageEvent;
                dmgArea.DamageEvent += OnMeleeDamage;
            }

            dmgAreaObj.SetActive( false );
        }

        /// <summary>
        /// Payload layouts: melee carries position in data 0-2, direction in 3-5 and the melee type
        /// as a float in 6. Ranged, special and WhirlwindStart carry a position in data 0-2, and
        /// ranged picks its area from ids[0]. The shared index i advances with each read, and C#
        /// evaluates arguments left to right, so the order of the Vector3 arguments matters.
        /// </summary>
        public override void EffectCommandHandler( AvatarItem.EffectCommandEventData data )
        {
            base.EffectCommandHandler( data );

            UpdateType eventId = (UpdateType)data.commandId;
            int i = 0;
            switch( eventId )
            {
                case UpdateType.MeleeAttackHit:
                    // The attack type is set before AttackAttempt fires, so listeners see this
                    // hit's kind in the shared _attackEventData.
                    _attackEventData.type = DamageType.SecondaryAttack;
                    GameManagers.Events.Trigger( "AttackAttempt", _attackEventData );

                    AvatarItem.EffectParamsEventData meleeEffectData = (AvatarItem.EffectParamsEventData)data;
                    Vector3 attackPos = new Vector3( meleeEffectData.data[i++], meleeEffectData.data[i++], meleeEffectData.data[i++] );
                    Vector3 attackDir = new Vector3( meleeEffectData.data[i++], meleeEffectData.data[i++], meleeEffectData.data[i++] );

                    // The type travels as a float and is truncated to int before the enum cast. An
                    // unlisted value starts no routine.
                    switch( (BossWeapon_Plunger.MeleeAttackType)(int)meleeEffectData.data[i++] )
                    {
                        case BossWeapon_Plunger.MeleeAttackType.Regular:
                            if( _meleeAttackRoutine != null ) { StopCoroutine( _meleeAttackRoutine ); }
                            // The regular melee hit and all upgraded variants share
                            // meleeAttackDuration.
                            _meleeAttackRoutine = StartCoroutine( _AttackHitRoutine( meleeDmgArea, attackPos, attackDir, meleeAttackDuration, DamageType.SecondaryAttack ) );
                            break;
                        case BossWeapon_Plunger.MeleeAttackType.Upgraded0:
                            if( _upgradedMeleeAttack0Routine != null ) { StopCoroutine( _upgradedMeleeAttack0Routine ); }
                            _upgradedMeleeAttack0Routine = StartCoroutine( _AttackHitRoutine( upgradedMeleeDmgArea_0, attackPos, attackDir, meleeAttackDuration, DamageType.SecondaryAttack ) );
                            break;
                        case BossWeapon_Plunger.MeleeAttackType.Upgraded1:
                            if( _upgradedMeleeAttack1Routine != null ) { StopCoroutine( _upgradedMeleeAttack1Routine ); }
                            _upgradedMeleeAttack1Routine = StartCoroutine( _AttackHitRoutine( upgradedMeleeDmgArea_1, attackPos, attackDir, meleeAttackDuration, DamageType.SecondaryAttack ) );
                            break;
                        case BossWeapon_Plunger.MeleeAttackType.Upgraded2:
                            if( _upgradedMeleeAttack2Routine != null ) { StopCoroutine( _upgradedMeleeAttack2Routine ); }
                            _upgradedMeleeAttack2Routine = StartCoroutine( _AttackHitRoutine( upgradedMeleeDmgArea_2, attackPos, attackDir, meleeAttackDuration, DamageType.SecondaryAttack ) );
                            break;
                    }
                    break;

                case UpdateType.RangedAttackHit:
                    AvatarItem.EffectParamsEventData rangedEffectData = (AvatarItem.EffectParamsEventData)data;
                    Vector3 attackPos1 = new Vector3( rangedEffectData.data[i++], rangedEffectData.data[i++], rangedEffectData.data[i++] );
                    _attackEventData.type = DamageType.PrimaryAttack;
                    GameManagers.Events.Trigger( "AttackAttempt", _attackEventData );
                    // An id of 0 picks the regular area and 1 the upgraded one. Any other id still
                    // raises AttackAttempt but places no area. Vector3.forward as the direction
                    // leaves the area with identity rotation.
                    switch( rangedEffectData.ids[0] )
                    {
                        case 0:
                            if( _rangedAttackRoutine != null ) { StopCoroutine( _rangedAttackRoutine ); }
                            _rangedAttackRoutine = StartCoroutine( _AttackHitRoutine( rangedDmgArea, attackPos1, Vector3.forward, rangedAttackDuration, DamageType.PrimaryAttack ) );
                            break;
                        case 1:
                            if( _upgradedRangedAttackRoutine != null ) { StopCoroutine( _upgradedRangedAttackRoutine ); }
                            _upgradedRangedAttackRoutine = StartCoroutine( _AttackHitRoutine( upgradedRangedDmgArea, attackPos1, Vector3.forward, rangedAttackDuration, DamageType.PrimaryAttack ) );
                            break;
                    }
                    break;

                case UpdateType.SpecialAttackHit:
                    AvatarItem.EffectParamsEventData specialEffectData = (AvatarItem.EffectParamsEventData)data;
                    Vector3 attackPos4 = new Vector3( specialEffectData.data[i++], specialEffectData.data[i++], specialEffectData.data[i++] );
                    // Special hits raise no AttackAttempt of their own and run with the rage
                    // damage type.
                    if( _specialAttackRoutine != null ) { StopCoroutine( _specialAttackRoutine ); }
                    _specialAttackRoutine = StartCoroutine( _AttackHitRoutine( specialDmgArea, attackPos4, Vector3.forward, specialAttackDuration, DamageType.RageAttack ) );
                    break;

                case UpdateType.WhirlwindStart:
                    _attackEventData.type = DamageType.RageAttack;
                    GameManagers.Events.Trigger( "AttackAttempt", _attackEventData );
                    GameManagers.Events.Trigger( "RageAbilityStart", _actionData );

                    AvatarItem.EffectParamsEventData eventDataWhirlwindStart = (AvatarItem.EffectParamsEventData)data;
                    _whirlwindCentre = new Vector3( eventDataWhirlwindStart.data[i++], eventDataWhirlwindStart.data[i++], eventDataWhirlwindStart.data[i++] );
                    // Each start adds one subscription and each WhirlwindEnd removes one, so
                    // starts and ends need to pair up.
                    whirlwindTrigger.gameObject.SetActive( true );
                    whirlwindTrigger.OnTriggerEnterCallback += OnWhirlwindEnter;
                    break;

                case UpdateType.WhirlwindEnd:
                    // Modifiers are removed before the list is cleared and the trigger hidden, so
                    // no caught hero keeps the effect.
                    for( int s = 0; s < _whirlwindTargets.Count; ++s )
                    {
                        _whirlwindTargets[s].ModifierStack.RemoveModifier( _modifierId );
                    }
                    _whirlwindTargets.Clear();
                    whirlwindTrigger.gameObject.SetActive( false );
                    whirlwindTrigger.OnTriggerEnterCallback -= OnWhirlwindEnter;
                    // RageAbilityEnd fires half a second after the whirlwind ends rather than at
                    // once.
                    StartCoroutine( RageDispellRoutineHack() );
                    break;

                case UpdateType.WhirlwindSpin:
                    AvatarItem.EffectParamsEventData eventDataWhirlwindSpin = (AvatarItem.EffectParamsEventData)data;
                    // Each spin tick reapplies the modifier to every hero caught so far.
                    for( int s = 0; s < _whirlwindTargets.Count; ++s )
                    {
                        _whirlwindTargets[s].ModifierStack.AddModifier( _modifierId, _ownerState.Id );
                    }
                    break;

                case UpdateType.Update:

                    // Switches to upgraded values in place: the regular ranged area now deals
                    // upgraded damage, and the special and whirlwind radii grow. Re-running
                    // SetupDmgArea also deactivates those areas, and the whirlwind trigger is
                    // switched off here as well.
                    SetupDmgArea( rangedDmgArea, (int)_config.upgradedRangedAttackDamage, (int)_config.upgradedRangedAttackRage, _config.upgradedRangedMegaDamage, true );

                    SetupDmgArea( specialDmgArea, (int)_config.upgradedRageDamage, 0, _config.upgradedRageMegaDamage, false );
                    specialDmgCollider.radius = _config.upgradedRageRadius;

                    whirlwindTrigger.gameObject.SetActive( false );
                    whirlwindCollider.radius = _config.upgradedSuckRadius;
                    break;

                case UpdateType.AttackTelegraph:
                    AvatarItem.EffectParamsEventData eventDataTelegraph = data as AvatarItem.EffectParamsEventData;
                    // Copies one id and four floats into the reusable telegraph payload before
                    // forwarding it, so the incoming data must carry at least that many entries.
                    _damageTelegraphEventData.ids[0] = eventDataTelegraph.ids[0];
                    _damageTelegraphEventData.data[0] = eventDataTelegraph.data[0];
                    _damageTelegraphEventData.data[1] = eventDataTelegraph.data[1];
                    _damageTelegraphEventData.data[2] = eventDataTelegraph.data[2];
                    _damageTelegraphEventData.data[3] = eventDataTelegraph.data[3];
                    SendEffectEvent( c_ItemEffectEvent_DamageTelegraph, _damageTelegraphEventData );
                    break;

            }
        }

        /// <summary>
        /// Counts a collider only if its layer is in whirlwindMask and it belongs to a damage
        /// receiver with a player collision owner. For example, layer 9 gives 1 &lt;&lt; 9 = 512,
        /// which must be set in the mask. The owner is cast to HeroAvatarState, and the Contains
        /// check keeps each hero in the list once, so the modifier is added once on entry.
        /// </summary>
        private void OnWhirlwindEnter( Collider other )
        {
            if( ( 1 << other.gameObject.layer & whirlwindMask.value ) != 0 )
            {
                DamageReceiverCollider playerCollider = other.gameObject.GetComponent<DamageReceiverCollider>();
                if( playerCollider && playerCollider.receiver.playerCollision )
                {
                    HeroAvatarState state = (HeroAvatarState)playerCollider.receiver.playerCollision.owner;
                    if( state )
                    {
                        if( !_whirlwindTargets.Contains( state ) )
                        {
                            _whirlwindTargets.Add( state );
                            state.ModifierStack.AddModifier( _modifierId, _ownerState.Id );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits half a second, then raises RageAbilityEnd with the same action data used for
        /// RageAbilityStart.
        /// </summary>
        private IEnumerator RageDispellRoutineHack()
        {
            yield return new WaitForSeconds(0.5f);
            GameManagers.Events.Trigger( "RageAbilityEnd", _actionData );
        }

        /// <summary>
        /// If the area is still showing from an earlier hit, hides it and waits a frame so it is
        /// off for a frame before reappearing. The area is unparented to sit at the world position
        /// facing dir, stays active for the given seconds, then is hidden and reparented to this
        /// weapon. A routine stopped during its wait leaves the area active and unparented until
        /// the next routine for that area resets it.
        /// </summary>
        private IEnumerator _AttackHitRoutine( GameObject dmgArea, Vector3 pos, Vector3 dir, float time, DamageType type )
        {
            _attackEventData.type = type;
            if( dmgArea.activeSelf )
            {
                dmgArea.SetActive( false );
                yield return null;
            }

            dmgArea.transform.SetParent( null );
            dmgArea.transform.position = pos;
            dmgArea.transform.rotation = Quaternion.LookRotation( dir, Vector3.up );
            dmgArea.SetActive( true );
            yield return new WaitForSeconds( time );
            dmgArea.SetActive( false );
            dmgArea.transform.SetParent( transform );
        }

        /// <summary>
        /// Shows damage numbers on the owner's controller when a boss not run by a bot lands
        /// positive damage on a valid entity. Always returns false.
        /// </summary>
        public bool OnMeleeDamage( DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt )
        {
            if( !_ownerState.player.character.RoomPlayer.IsBot() && damageReceiver.OwnerId != EntityId.Invalid && damageDealt > 0.0f )
            {
                GameFxManager.PlayFxData fxData = new GameFxManager.PlayFxData(
                                            _ownerState.Id,
                                            null, null, new GameFxManager.DamageFxData(), -1 );
                fxData.dmgData.damage = damageTrigger.damage;
                fxData.dmgData.dmgType = (int)damageTrigger.damageType;
                fxData.targetId = (int)damageReceiver.OwnerId.Value;

                int fxId;
                GameManagers.Fx.PlayOnController( _ownerState, (int)GameManagers.Fx.damageNumbers, fxData, out fxId );
            }
            return false;
        }

        /// <summary>
        /// Estimates how far the target is from being hit by each attack type, with 0 meaning it is
        /// within reach. _config is refreshed from the current weapon params first.
        /// </summary>
        public override float GetDistanceToDamage( Vector3 pos, Vector3 targetPos, DamageType damageType )
        {
            _config = GetCurrentWeaponParams() as BossWeaponParams_Plunger;

            float distance;
            switch( damageType )
            {
                case DamageType.PrimaryAttack:
                    // Example: a target 5 units away with a ranged radius of 2 gives 3, and
                    // anything closer than 2 gives 0.
                    distance = Mathf.Max( VectorMath.V3DeltaMagnitude( targetPos, pos ) - _primaryDamageRadius, 0.0f );
                    break;
                case DamageType.SecondaryAttack:
                    Vector3 deltaVec;
                    // Projects pos onto the weapon's forward and right axes to match the Rect
                    // built in Setup.
                    VectorMath.V3Sub( pos, _transform.position, out deltaVec );
                    float z = VectorMath.V3Dot( deltaVec, _transform.forward );
                    float x = VectorMath.V3Dot( deltaVec, _transform.right );
                    if( z > _secondaryDamageBounds.yMin && z < _secondaryDamageBounds.yMax
                        && x > _secondaryDamageBounds.xMin && x < _secondaryDamageBounds.xMax )
                    {
                        distance = 0.0f;
                    }
                    else
                    {
                        // Outside the rect, the result is the larger per-axis overshoot. With
                        // bounds x -0.5..0.5 and z 0..4, a point at z 5, x 0 gives max(|5-2|-2,
                        // |0-0|-0.5) = max(1, -0.5) = 1. The comparisons are strict, so a point on
                        // an edge lands here with a value of 0.
                        distance = Mathf.Max( Mathf.Abs( z - _secondaryDamageBounds.center.y ) - ( _secondaryDamageBounds.height / 2.0f ), Mathf.Abs( x - _secondaryDamageBounds.center.x ) - ( _secondaryDamageBounds.width / 2.0f ) );
                    }
                    break;
                case DamageType.RageAttack:
                    // Reach is suckRadius from the current params.
                    distance = Mathf.Max( VectorMath.V3DeltaMagnitude( targetPos, pos ) - _config.suckRadius, 0.0f );
                    break;
                default:
                    // Unlisted damage types count as already in reach.
                    distance = 0.0f;
                    break;
            }
            return distance;
        }

        /// <summary>
        /// Reused for every telegraph command instead of allocating a new payload per event.
        /// </summary>
        private AvatarItemEffect.EventData _damageTelegraphEventData = new AvatarItemEffect.EventData( 1, 4 );
    }
}
