/*
 * Holds the networked state of a boss character: hit points scaled by player count, a threshold at
 * which the boss gets a one-time upgrade, two gadget cooldowns, teleport and incapacitate
 * requests, and the target position its controller reports. Requests are raised as state events on
 * stateEventsChannel and handled in _OnStateEvent. There peers act according to isController and
 * isMaster, and the master finishes each flow when a Result event comes back. _ApplyDamage caps
 * damage so hit points land on the threshold, and _ChangeHitpoints then raises the upgrade request
 * once. StartAsLocalPlayer binds the avatar to the BossController singleton, and OnEntityDestroy
 * undoes those bindings.
 */
using UnityEngine;
using TalviNix.UI;

namespace TalviNix
{
    /// <summary>
    /// State event payload that differs from its base only in starting with tryResync set to true.
    /// </summary>
    public class BossEventData : StateEventData
    {
        public BossEventData() { tryResync = true; }
    }

    public class BossAvatarState : AvatarState
    {
        /// <summary>
        /// Weapon action ids past BossWeapon.WeaponAction's.
        /// </summary>
        private enum BossAvatarAction { SpawnVolume = 5, Teleport }

        private BossParameters _parameters = null;
        /// <summary>
        /// Fetched lazily from the character's parameters and cached; if they are not
        /// BossParameters the cast yields null and the lookup repeats on every access.
        /// </summary>
        public BossParameters Params
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = player.character.Parameters as BossParameters;
                }

                return _parameters;
            }
        }

        /// <summary>
        /// Hit points at or below which the upgrade is requested. It is set to upgradeAtPercentage
        /// of max hit points minus one, and after the upgrade it is also the ceiling for hit
        /// points.
        /// </summary>
        private float _upgradeAtValue = 0f;
        public float UpgradeThresholdValue { get { return _upgradeAtValue; } set { _upgradeAtValue = value; } }


        /// <summary>
        /// _upgradeRequested keeps the upgrade request to one firing; _isUpgraded becomes true when
        /// this peer applies the Upgrade event.
        /// </summary>
        private bool _upgradeRequested = false;
        private bool _isUpgraded = false;
        public bool Upgraded { get { return _isUpgraded; } }

        /// <summary>
        /// Last target point reported through TargetPos events, from either the local controller or
        /// the avatar event channel.
        /// </summary>
        protected Vector3 _targetPosition = Vector3.zero;
        public Vector3 TargetPosition { get { return _targetPosition; } }

        private float _primaryGadgetCd = 0f;
        public float _maxPrimaryGadgetCd = 0f;
        protected int _primarySyncCd = -1;
        /// <summary>
        /// Setting the value sends a Cooldown_Extra_0 resource event only when it crosses into
        /// another tenth of the maximum, or reaches zero or the maximum. Example: with maximum 5,
        /// going from 4.9 to 4.6 keeps the rounded bucket at 10 and sends nothing, while 4.4 gives
        /// ceil(8.8)=9 and sends an event.
        /// </summary>
        public float PrimaryGadgetCd
        {
            get
            {
                return _primaryGadgetCd;
            }
            set
            {
                if (_primaryGadgetCd != value)
                {
                    // The direction of change goes with the event so receivers in _OnStateEvent
                    // can tell increases from decreases.
                    bool increase = _primaryGadgetCd < value;

                    _primaryGadgetCd = value;

                    int rounded = (int) Mathf.Ceil((_primaryGadgetCd / _maxPrimaryGadgetCd) * 10f);
                    if (rounded != _primarySyncCd || _primaryGadgetCd == 0f || _primaryGadgetCd == _maxPrimaryGadgetCd)
                    {
                        _primarySyncCd = rounded;
                        stateEventsChannel.TriggerEvent((int)AvatarState.StateEvents.Resource, new AvatarResourceEventData { resource = AvatarState.Resource.Cooldown_Extra_0, value = _primaryGadgetCd, maxValue = _maxPrimaryGadgetCd, increasingValue = increase }, -1);
                    }
                }
            }
        }
        private float _secondaryGadgetCd = 0f;
        public float _maxSecondaryGadgetCd = 0f;
        protected int _secondarySyncCd = -1;
        /// <summary>
        /// Same tenth-bucket throttling as PrimaryGadgetCd, reported as Cooldown_Extra_1.
        /// </summary>
        public float SecondaryGadgetCd
        {
            get
            {
                return _secondaryGadgetCd;
            }
            set
            {
                if (_secondaryGadgetCd != value)
                {
                    bool increase = _secondaryGadgetCd < value;

                    _secondaryGadgetCd = value;

                    int rounded = (int)Mathf.Ceil((_secondaryGadgetCd / _maxSecondaryGadgetCd) * 10f);
                    if (rounded != _secondarySyncCd || _secondaryGadgetCd == 0f || _secondaryGadgetCd == _maxSecondaryGadgetCd)
                    {
                        _secondarySyncCd = rounded;
                        stateEventsChannel.TriggerEvent((int)AvatarState.StateEvents.Resource, new AvatarResourceEventData { resource = AvatarState.Resource.Cooldown_Extra_1, value = _secondaryGadgetCd, maxValue = _maxSecondaryGadgetCd, increasingValue = increase }, -1);
                    }
                }
            }
        }


        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Tears down the boss: releases the Fx registration and item effects, destroys the
        /// BossController object, and detaches the avatar handlers subscribed in StartAsLocalPlayer
        /// before unloading the avatar.
        /// </summary>
        void OnEntityDestroy()
        {
            if (GameManagers.Fx != null)
                GameManagers.Fx.UnregisterPlayer(this);

            if (ItemEffects != null)
            {
                foreach (var kvp in ItemEffects)
                    kvp.Value.Cleanup();
            }

            if (BossController.instance)
                Destroy(BossController.instance.gameObject);

            if (avatar)
            {
                avatar.OnTriggerItemEvent -= _RelayItemEvents;
                avatar.OnTriggerAvatarEvent -= _RelayControllerEvents;

                OnResourceChanged -= avatar.ResourceChangedHandler;

                avatar.UnloadAvatar();
            }
        }

        /// <summary>
        /// Hit points scale between minHitPoints and hitPoints with the player count, clamped
        /// outside minHpHeroCount..maxHpHeroCount. Example: min 1000, max 2000, range 1..4 and
        /// count 3 give InverseLerp 2/3 and 1666.7 hit points. With upgradeAtPercentage 0.5 the
        /// threshold is then 832.3.
        /// </summary>
        private void InitialiseHp()
        {
            // Uses one less than the room's player count.
            int playerCount = GameManagers.Room.GetPlayerCount(true) - 1;
            _hitPoints = Mathf.Lerp(Params.minHitPoints, Params.hitPoints, Mathf.Clamp01(Mathf.InverseLerp(Params.minHpHeroCount, Params.maxHpHeroCount, playerCount)));
            MaxHitPoints = _hitPoints;

            _upgradeAtValue = Params.upgradeAtPercentage * _maxHitPoints - 1f;
        }

        /// <summary>
        /// On the master, hit points are computed here and both rage bounds are set to maxRage.
        /// </summary>
        public override void OnStartMaster()
        {
            base.OnStartMaster();

            InitialiseHp();

            minRagePoints = Params.maxRage;
            maxRagePoints = Params.maxRage;
        }

        public override void OnInitialize()
        {
            base.OnInitialize();

            GameManagers.Match.OnStateChanged += _OnMatchStateMaster;
        }

        void _OnMatchStateMaster(MatchManager.State state)
        {
        }

        /// <summary>
        /// Non-master peers compute hit points here, so each peer runs InitialiseHp once; here the
        /// rage bounds span minRage to maxRage.
        /// </summary>
        public override void OnStartSlave()
        {
            base.OnStartSlave();

            minRagePoints = Params.minRage;
            maxRagePoints = Params.maxRage;

            if (!isMaster)
                InitialiseHp();
        }

        /// <summary>
        /// The avatar is set up only when a BossController exists. The local boss then creates its
        /// avatar under the controller, routes controller, item and avatar events through it, loads
        /// it for the player's faction and moves the collision object onto the controller so it
        /// follows. The HUD is registered either way.
        /// </summary>
        protected override void StartAsLocalPlayer()
        {
            base.StartAsLocalPlayer();

            if (BossController.instance)
            {
                BossController.instance.AvatarState = this;
                avatar = Avatar.CreateAndAttachAvatar(Config, BossController.instance.transform, true);
            
                avatar.AvatarState = this;

                OnResourceChanged += avatar.ResourceChangedHandler;

                BossController.instance.OnControllerEvent += avatar.ControllerEventHandler;
                BossController.instance.OnControllerEvent += _LocalControllerEvents;

                avatar.OnTriggerItemEvent += _RelayItemEvents;
                avatar.OnTriggerAvatarEvent += _RelayControllerEvents;

                avatarEventsChannel.AddListener(_ReceiveAvatarEvents);

                itemEventsChannel.AddListener(_OnItemEvent);
                itemEffectEventsChannel.AddListener(_OnItemEffectEvent);

                avatar.LoadAvatar(player.character.RoomPlayer.Faction);

                BossController.instance.RefreshConfigValue(false);

                OnToggleCollision += BossController.instance.OnToggleCollision;

                // A zero local position keeps the collision centered on the controller transform.
                PlayerCollision.transform.SetParent(BossController.instance.transform);
                PlayerCollision.transform.localPosition = Vector3.zero;
            }

            if (Menu<GameHUD>.Instance)
                Menu<GameHUD>.Instance.Register(this);
        }

        protected override void StartAsNonLocalPlayer()
        {
            base.StartAsNonLocalPlayer();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (isMaster && GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged -= _OnMatchStateMaster;
            }
        }

        /// <summary>
        /// Handles controller events on the local peer; only TargetPos is used, and it updates
        /// _targetPosition.
        /// </summary>
        void _LocalControllerEvents(int eventId, IEventData data)
        {
            switch ((BossAvatar.AvatarEvent)eventId)
            {
                case BossAvatar.AvatarEvent.TargetPos: 
                    _targetPosition = (data as Vector3EventData).value;
                    break;
            }
        }

        protected override void _ReceiveAvatarEvents(int eventId, IEventData data)
        {
            base._ReceiveAvatarEvents(eventId, data);

            switch ((BossAvatar.AvatarEvent)eventId)
            {
                case BossAvatar.AvatarEvent.TargetPos:
                    _targetPosition = (data as Vector3EventData).value;
                    break;
            }
        }

        /// <summary>
        /// Dispatches state events shared by all peers. Several cases compare a flag carried in the
        /// event with isController, so one flag value is acted on by the controlling peer and the
        /// other by the rest.
        /// </summary>
        protected override void _OnStateEvent(int eventId, IEventData data)
        {
            base._OnStateEvent(eventId, data);

            StateEvents stateEvent = (StateEvents)eventId;
            switch (stateEvent)
            {
                case StateEvents.Resource:
                    {
                        var resourceEventData = data as AvatarResourceEventData;

                        float oldValue = 0f;
                        float newValue = 0f;
                        float maxValue = 0f;

                        // Cooldown updates are written to the fields directly rather than through
                        // the properties, because the properties would send another resource
                        // event.
                        switch (resourceEventData.resource)
                        {
                            case Resource.HitPoints:
                                if (!isMaster)
                                    UpgradeThresholdValue = _maxHitPoints * Params.upgradeAtPercentage;
                                break;
                            case Resource.Cooldown_Extra_0:
                                {
                                    oldValue = _primaryGadgetCd;
                                    // An update is dropped only when it is flagged as increasing
                                    // yet lower than the current value. Example: with current 3,
                                    // an incoming 2 marked increasing is ignored, while 2 marked
                                    // decreasing, or 0, is applied.
                                    if (resourceEventData.value == 0f || !resourceEventData.increasingValue || resourceEventData.value >= oldValue)
                                    {
                                        _primaryGadgetCd = resourceEventData.value;
                                        newValue = _primaryGadgetCd;

                                        _maxPrimaryGadgetCd = resourceEventData.maxValue;
                                        maxValue = _maxPrimaryGadgetCd;

                                        OnResourceChanged?.Invoke(this, resourceEventData.resource, oldValue, newValue, maxValue);
                                    }
                                }
                                break;
                            case Resource.Cooldown_Extra_1:
                                {
                                    oldValue = _secondaryGadgetCd;
                                    if (resourceEventData.value == 0f || !resourceEventData.increasingValue || resourceEventData.value >= oldValue)
                                    {
                                        _secondaryGadgetCd = resourceEventData.value;
                                        newValue = _secondaryGadgetCd;

                                        _maxSecondaryGadgetCd = resourceEventData.maxValue;
                                        maxValue = _maxSecondaryGadgetCd;

                                        OnResourceChanged?.Invoke(this, resourceEventData.resource, oldValue, newValue, maxValue);
                                    }
                                }
                                break;
                        }
                    }
                    break;

                case StateEvents.State:
                    // The death event goes to the avatar only if the state is already Dead when
                    // the State event is handled.
                    if (_avatarState == State.Dead)
                        avatar.ProcessAvatarEvent((int)BossAvatar.AvatarEvent.Death, BoolEventData.c_True);
                    break;

                // Every peer plays the teleport on its avatar, but only the controller reports the
                // outcome as a Result event, which the master hands to the stored callback. The
                // result event data object is reused between teleports.
                case StateEvents.Teleport:
                    if (_avatarResultEventData == null)
                        _avatarResultEventData = new AvatarStateResultEventData();
                    _avatarResultEventData.eventId = StateEvents.Teleport;
                    _avatarResultEventData.result = avatar.ProcessAvatarEvent((int)BossAvatar.AvatarEvent.Teleport, data);
                    if (isController)
                        stateEventsChannel.TriggerEvent((int)StateEvents.Result, _avatarResultEventData, -1);
                    break;

                case StateEvents.Upgrade:
                    {
                        var upgradeData = data as BossUpgradeEventData;
                        // The matching peer applies the upgrade once: it sets _isUpgraded, blocks
                        // modifiers for three seconds and plays the upgrade, passing silentUpgrade
                        // to the avatar. The early return ends the handler when the boss is
                        // already upgraded.
                        if (upgradeData.value == isController)
                        {
                            if (_isUpgraded)
                                return;

                            _isUpgraded = true;

                            BlockModifiers(3f);
                            avatar.ProcessAvatarEvent((int)BossAvatar.AvatarEvent.Upgrade, upgradeData.silentUpgrade ? BoolEventData.c_True : BoolEventData.c_False);
                        }
                    }
                    break;

                case StateEvents.Incapacitate:
                    // Incapacitate() sends true, which the controller plays; the master's
                    // _IncapacitateBoss later sends false, which the other peers play.
                    if ((data as BoolEventData).value == isController)
                    {
                        avatar.ProcessAvatarEvent((int)BossAvatar.AvatarEvent.MegaDamage, BoolEventData.c_True);
                    }
                    break;

                // Only the master finishes flows. A successful Upgrade result runs _UpgradeBoss,
                // and a successful Incapacitate result runs _IncapacitateBoss. A Teleport result
                // goes to the waiting callback, which is then cleared so it runs at most once.
                case StateEvents.Result:
                    if (isMaster)
                    {
                        var resultData = data as AvatarStateResultEventData;
                        switch (resultData.eventId)
                        {
                            case StateEvents.Upgrade:
                                if (resultData.result)
                                    _UpgradeBoss();
                                break;

                            case StateEvents.Incapacitate:
                                if (resultData.result)
                                    _IncapacitateBoss();
                                break;

                            case StateEvents.Teleport:
                                if (_teleportCallback != null)
                                    _teleportCallback(this, resultData.result);
                                _teleportCallback = null;
                                break;
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Only the controller moves the BossController transform to the spawn point chosen by the
        /// match mode.
        /// </summary>
        public override void ResetControllerToSpawnPoint()
        {
            if (isController)
            {
                var spawnPoint = GameManagers.Match.Mode.GetSpawnPoint(player);
                BossController.instance.transform.SetPositionAndRotation(spawnPoint.transform.position, spawnPoint.transform.rotation);
            }
        }

        /// <summary>
        /// Returns zero while the SpawnVolume action plays. Before the upgrade, damage is capped at
        /// the gap between current hit points and the threshold, so one hit cannot pass it.
        /// Example: at 900 hit points with threshold 832.3, a 200 hit is cut to 67.7.
        /// </summary>
        protected override float _ApplyDamage(EntityId attacker, float damage, DamageType type, HeroRageLevel rageLevel)
        {
            if( avatar.Weapon.IsActionPlaying((int)BossAvatarAction.SpawnVolume) )
                return 0f;

            // After the upgrade the upper bound is the damage itself, so only negative damage is
            // changed, becoming zero.
            damage = Mathf.Clamp(damage, 0f, Upgraded ? damage : Mathf.Abs(_hitPoints - _upgradeAtValue));

            return base._ApplyDamage(attacker, damage, type, rageLevel);
        }

        /// <summary>
        /// After the upgrade, hit points cannot rise above the threshold. A drop sends DamageTaken
        /// with the fraction of max hit points and may request the upgrade. Any other change,
        /// including an unchanged value, sends HealthRestored.
        /// </summary>
        protected override void _ChangeHitpoints(float newHp)
        {
            float previousHp = _hitPoints;

            newHp = Mathf.Clamp(newHp, 0f, _isUpgraded ? _upgradeAtValue : _maxHitPoints);

            base._ChangeHitpoints(newHp);

            _hitPointsEventData.value = newHp / _maxHitPoints;

            if (newHp < previousHp)
            {
                avatarEventsChannel.TriggerEvent((int)BossAvatar.AvatarEvent.DamageTaken, _hitPointsEventData, -1);

                // The threshold must be positive, so a percentage that yields zero or less never
                // requests an upgrade through damage.
                if (newHp <= _upgradeAtValue && _upgradeAtValue > 0f && !_upgradeRequested)
                {
                    _upgradeRequested = true;
                    stateEventsChannel.TriggerEvent((int)StateEvents.Upgrade, new BossUpgradeEventData(true, false), -1);
                }
            }
            else
                avatarEventsChannel.TriggerEvent((int)BossAvatar.AvatarEvent.HealthRestored, _hitPointsEventData, -1);
        }

        /// <summary>
        /// Keeps the threshold in step with a new maximum, using the same formula as InitialiseHp.
        /// </summary>
        protected override void _ChangeMaxHitpoints(float newMaxHp)
        {
            base._ChangeMaxHitpoints(newMaxHp);

            _upgradeAtValue = Params.upgradeAtPercentage * _maxHitPoints - 1f;
        }

        /// <summary>
        /// Sets _soonestAcceptedModifierTime to time seconds after now; the Upgrade handler uses
        /// three seconds.
        /// </summary>
        public void BlockModifiers(float time)
        {
            _soonestAcceptedModifierTime = Time.time + time;
        }

        /// <summary>
        /// Upgrade on the master: raises a PlayerUpgrade game event and incapacitates every hero
        /// avatar for upgradeDuration, pushing each away from the boss. It then sends the Upgrade
        /// event whose flag the non-controller peers act on.
        /// </summary>
        void _UpgradeBoss()
        {
            GameManagers.Events.Trigger("PlayerUpgrade", _eventData);

            for (int i = 0; i < AvatarState.Instances.Count; ++i)
            {
                var avatarState = AvatarState.Instances[i] as HeroAvatarState;

                if (avatarState)
                    avatarState.Incapacitate((avatarState.transform.position - transform.position).normalized, Params.upgradeDuration, Params.upgradeDisablesColliders);
            }

            stateEventsChannel.TriggerEvent((int)StateEvents.Upgrade, new BossUpgradeEventData(false, false), -1);
        }

        System.Action<AvatarState, bool> _teleportCallback = null;
        BossBehaviour_Teleport.EventData _teleportData = null;
        /// <summary>
        /// A teleport starts only while the boss is alive and not already teleporting; otherwise
        /// the callback gets false at once. The callback is held until the master handles the
        /// Teleport result, and a newer request replaces it.
        /// </summary>
        public override void Teleport(Vector3 origin, Vector3 destination, System.Action<AvatarState, bool> callback = null)
        {
            if (CurrentState == State.Alive && !((BossAvatar)avatar).Weapon.IsActionPlaying((int)BossAvatarAction.Teleport))
            {
                _teleportCallback = callback;

                if (_teleportData == null)
                    _teleportData = new BossBehaviour_Teleport.EventData();

                _teleportData.origin        = origin;
                _teleportData.destination   = destination;

                stateEventsChannel.TriggerEvent((int)StateEvents.Teleport, _teleportData, -1);
            }
            else
            {
                if (callback != null)
                    callback(this, false);
            }
        }

        /// <summary>
        /// Requests the upgrade at once when upgradeAtPercentage is 1 or more, under the same
        /// one-time guard as the damage path.
        /// </summary>
        public void _BossPresetupUpgrade()
        {
            if (Params.upgradeAtPercentage >= 1f && !_upgradeRequested)
            {
                _upgradeRequested = true;
                stateEventsChannel.TriggerEvent((int)StateEvents.Upgrade, new BossUpgradeEventData(true, true), -1);
            }
        }

        public void Incapacitate()
        {
            if (CurrentState == State.Alive)
                stateEventsChannel.TriggerEvent((int)StateEvents.Incapacitate, BoolEventData.c_True, -1);
        }

        void _IncapacitateBoss()
        {
            stateEventsChannel.TriggerEvent((int)StateEvents.Incapacitate, BoolEventData.c_False, -1);
        }

        /// <summary>
        /// When the boss is upgraded, a resync request also resends the Upgrade event, which
        /// non-controller peers act on, so resyncing peers see the upgraded state.
        /// </summary>
        protected override void _OnResyncReq(IEventData obj)
        {
            base._OnResyncReq(obj);
            if (_isUpgraded)
                stateEventsChannel.TriggerEvent((int)StateEvents.Upgrade, new BossUpgradeEventData(false, true), -1);
        }

        /// <summary>
        /// Returns the boss transform's position as is.
        /// </summary>
        public Vector3 GetBallisticPoint()
        {
            return transform.position;
        }
    }
}
