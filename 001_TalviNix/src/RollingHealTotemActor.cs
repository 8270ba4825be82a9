/*
 * Runs a boss gadget totem that rolls across the arena, bounces off walls and slows along a curve.
 * Heroes can damage it; if it survives the roll, it charges, despawns and heals the boss by
 * totemHealAmount. The master owns movement, hit points and timing. Peers follow through control
 * events (e_hitPoints, e_beginCharge, e_movementState, e_despawn), which drive
 * RollingHealTotemGeometry. OnDeath is raised either when the totem is destroyed or when it heals,
 * and the actor is then destroyed.
 */
using System.Collections;
using UnityEngine;
using TalviNix.Assets;
using TalviNix.Utils;
using System;

namespace TalviNix
{
    public class RollingHealTotemActor : TargetableActor, IFeeingActor
    {
        /// <summary>
        /// Ids of the totem's own events on the control channel.
        /// </summary>
        const ushort e_beginCharge = 10;
        const ushort e_movementState = 12;
        const ushort e_despawn = 13;      

        [Header("Parameters")]
        public float spawnInvulnerability = 0.8f;
        public LayerMask bounceLayerDetection;
        public float raycastLenght = 10.0f;
        public TalviNix.Assets.DataAssetReference parameters;
      

        [Header("References")]
        public DamageReceiver damageReceiver;
        public DamageTrigger damageTrigger;
        public Rigidbody rb;
        public GameFxAssetReference heal;
        public GameFxAssetReference pickup;

        private RollingHealTotemGeometry _totemGeo;

        private BossGadgetParams_RollingHealTotems _gadgetConfig;
        private Coroutine _rollingRoutine;
        private Vector3 _moveDirection;

        private float _rollTimeCurrent;
        private float _rollTimeMax;

        private float _initialSpawnHeight;
        private float _lastEnvCollisionTime;
        private bool _ready = false;

        /// <summary>
        /// Hero count that scales hit points; it stays 1 until a start method reads it.
        /// </summary>
        int _vikingsCount = 1;

        public Action<RollingHealTotemActor> OnDeath;

        public float MovementSpeedMultiplier { get; set; }
        public int MovementRootFlags { get; set; }


        #region Methods

        /// <summary>
        /// InverseLerp clamps, so counts outside the min/max range give the endpoint values.
        /// Example: min 2 heroes gives 100 HP and max 4 gives 200 HP; with 3 heroes the fraction is
        /// 0.5, Lerp gives 150, and CeilToInt rounds any fraction up.
        /// </summary>
        float _GetStartingHitPoints()
        {
            return Mathf.CeilToInt(Mathf.Lerp(_gadgetConfig.totemHitPointsMinVikings, _gadgetConfig.totemHitPointsMaxVikings, Mathf.InverseLerp(_gadgetConfig.minTotemsVikingsCount, _gadgetConfig.maxTotemsVikingsCount, _vikingsCount)));
        }

        protected override void Awake()
        {
            base.Awake();
            // Spawn height is recorded before peers move the actor, then passed to the geometry's
            // drop-in animation.
            _initialSpawnHeight = transform.position.y;
        }

         public override void OnStartMaster()
         {
            base.OnStartMaster();

            _vikingsCount = PlayerEntity.allHeroPlayers.Count;

            _gadgetConfig = MatchMode.Parameters.GetBossGadget(parameters.name) as BossGadgetParams_RollingHealTotems;

            // Onlt state setting logic. Geometry will be created on each peer
            HitPoints = _GetStartingHitPoints();

            // The receiver uses the boss player's team.
            damageReceiver.OwnerId = Id;
            damageReceiver.TeamId = PlayerEntity.bossPlayer.AvatarState.player.character.RoomPlayer.TeamId;
            damageReceiver.OnDamageReceivedCallback += _OnDamageReceivedCallback;
            damageReceiver.OnModifierAddedCallback += _AddModifierHandler;

            _moveDirection = transform.forward;

            // The roll lasts as long as the time of the slowdown curve's last key.
            _rollTimeMax = _gadgetConfig.slowdownCurve[_gadgetConfig.slowdownCurve.keys.Length - 1].time;

            ((ActorModifierStack)ModifierStack).OnDamageReceivedCallback += _OnDamageReceivedCallback;

            _rollingRoutine = StartCoroutine(_RollingRoutine());
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            _vikingsCount = PlayerEntity.allHeroPlayers.Count;
            // Slaves snap the actor to the HUD plane height, while the geometry drops in from the
            // recorded spawn height.
            transform.position = new Vector3(transform.position.x, HudPlane.instance.GetPosition().y, transform.position.z);

            _totemGeo = Geometry as RollingHealTotemGeometry;
            _totemGeo.PlaySpawnAnimation(_initialSpawnHeight);

            // Both colliders stay off on slaves; only the master's rolling routine turns them on.
            damageReceiver.gameObject.SetActive(false);
            damageTrigger.gameObject.SetActive(false);

            // A slave may never run OnStartMaster, but still needs the config for the life bar
            // ratio and the charge time.
            if (_gadgetConfig == null)
            {
                _gadgetConfig = MatchMode.Parameters.GetBossGadget(parameters.name) as BossGadgetParams_RollingHealTotems;
            }

            MovementSpeedMultiplier = 1f;
            MovementRootFlags = 0;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();

            damageReceiver.OnDamageReceivedCallback -= _OnDamageReceivedCallback;
            damageReceiver.OnModifierAddedCallback -= _AddModifierHandler;
        }

        /// <summary>
        /// Damage after death is ignored and reported as 0. Otherwise the full amount is reported
        /// even past zero: 50 damage on 30 HP leaves -20 and returns 50.
        /// </summary>
        private float _OnDamageReceivedCallback(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel)
        {
            if (_hitPoints <= 0f)
                return 0f;

            GeometryDamageReceived(EntityId.Invalid);

            HitPoints -= damage;

            if (_hitPoints <= 0)
            {
                // Stopping the roll here means a destroyed totem never reaches the heal step.
                if (_rollingRoutine != null)
                    StopCoroutine(_rollingRoutine);

                // Disable damage receiver once hitpoints hits 0
                damageReceiver.gameObject.SetActive(false);

                if (OnDeath != null)
                    OnDeath(this);

                // Enough !
                DestroyActor(0.5f);
            }

            return damage;
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);

            switch (eventId)
            {
                case e_hitPoints:
                    if (_totemGeo)
                    {
                        // Life bar ratio is current over starting HP, e.g. 75 / 150 = 0.5.
                        _totemGeo.UpdateLifebar(_hitPoints / _GetStartingHitPoints());
                        if (_hitPoints <= 0)
                        {
                            _totemGeo.PlayDeathSequence();
                        }
                    }
                        
                    break;

                case e_beginCharge:
                    // The inflation lasts totemExtraExpireTime seconds.
                    _totemGeo.PlayChargeAnimation(_gadgetConfig.totemExtraExpireTime);
                    break;
                case e_movementState:
                    _totemGeo.PlayRollAnimation((data as BoolEventData).value);
                    break;
                case e_despawn:
                    // The heal amount travels in the event so every peer shows the same number;
                    // the effects run when the geometry's Heal animation event fires.
                    int _healAmount = (data as IntEventData).value;
                    _totemGeo.PlayDespawnAnimation( () =>
                    {
                        // Heal avatar
                        GameFxManager.PlayFxData healFXData = new GameFxManager.PlayFxData(ownerId, new Vector3[1]);
                        healFXData.data[0] = _totemGeo.fxPos.position;
                        healFXData.dmgData = new GameFxManager.DamageFxData()
                        {
                            dmgType = (int)DamageType.Heal,
                            damage = _healAmount
                        };
                        healFXData.targetId = (int)PlayerEntity.bossPlayer.Id.Value;

                        int fxId;
                        GameManagers.Fx.Play(FxTarget.Local, (int)heal, healFXData, out fxId);

                        //play pickup
                        GameManagers.Fx.Play(FxTarget.Local, (int)pickup, new GameFxManager.PlayFxData(ownerId, transform.position), out fxId);
                    });
                    break;
            }
        }

        /// <summary>
        /// Each fixed step moves the totem along _moveDirection by curve(t) × fixedDeltaTime ×
        /// speed; a curve value of 4 at 0.02 s per step gives 0.08 units. The damage receiver and
        /// trigger switch on once, after spawnInvulnerability seconds.
        /// </summary>
        private IEnumerator _RollingRoutine()
        {
            while (_rollTimeCurrent < _rollTimeMax)
            {
                if (_rollTimeCurrent > spawnInvulnerability && !_ready)
                {
                    _ready = true;
                    damageReceiver.gameObject.SetActive(true);
                    damageTrigger.gameObject.SetActive(true);
                }

                rb.MovePosition(transform.position + _moveDirection * _gadgetConfig.slowdownCurve.Evaluate(_rollTimeCurrent) * Time.fixedDeltaTime * _GetMvSpeed(1.0f));
                yield return new WaitForFixedUpdate();
                _rollTimeCurrent += Time.fixedDeltaTime;

                RaycastHit __hit;
                // The ray starts 10 units up and looks ahead; on a hit, the surface normal
                // flattened to the ground becomes the new direction.
                if (Physics.Raycast(transform.position + Vector3.up * 10.0f, _moveDirection * raycastLenght, out __hit, raycastLenght, bounceLayerDetection))
                {
                    _moveDirection = __hit.normal.WithY(0.0f).normalized;
                }
            }

            // After the roll ends: charge, stop dealing damage, wait, despawn with the heal
            // amount, heal the boss, raise OnDeath, then destroy.
            _controlEventsChannel.TriggerEvent(e_beginCharge);
            damageTrigger.gameObject.SetActive(false);

            yield return new WaitForSeconds(_gadgetConfig.postActivationWaitTime);

            // Disable heal total
            _controlEventsChannel.TriggerEvent(e_despawn, new IntEventData((int)_gadgetConfig.totemHealAmount));
            State = States.Inactive;
            damageReceiver.gameObject.SetActive(false);

            //Send heal to player
            PlayerEntity.bossPlayer.AvatarState.HitPoints += _gadgetConfig.totemHealAmount;

            if (OnDeath != null)
                OnDeath(this);

            DestroyActor(1.0f);
        }

        private float _GetMvSpeed(float speed)
        {
            // Any root flag freezes movement completely.
            if (MovementRootFlags > 0)
                return 0f;

            return speed * MovementSpeedMultiplier;
        }

        #endregion
    }
}
