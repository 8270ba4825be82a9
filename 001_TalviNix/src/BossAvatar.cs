/*
 * Builds a boss avatar from its character's configuration: geometry (start or upgraded, with
 * per-character overrides), behaviours, HUD, weapon, up to three gadgets and sounds. Controller
 * input first passes through ControllerEventHandler, which drops events the weapon, gadgets or a
 * pending upgrade cannot accept. Accepted events go to TriggerAvatarEvent, which calls the base
 * class and then ProcessAvatarEvent locally, storing its result on
 * BossController.instance.lastEventSuccess. ProcessAvatarEvent turns event ids into weapon
 * actions, gadget uses, animation events and behaviours. An Upgrade event starts a coroutine that
 * sets _upgradePending, and attack presses are refused until it clears. Awake publishes the static
 * instance and OnDestroy clears it.
 */
using UnityEngine;
using System.Collections;

namespace TalviNix
{
    public class BossAvatar : Avatar
    {
        /// <summary>
        /// Set in Awake and set to null in OnDestroy, so it is null once the boss is destroyed.
        /// </summary>
        public static BossAvatar instance;

        /// <summary>
        /// Bit flags combined with OR, for example Hazard | Secondary is 0x05; All is 0xFF, which
        /// covers every defined bit.
        /// </summary>
        [System.Flags]
        public enum Abilites { Hazard = 0x01, Primary = 0x02, Secondary = 0x04, All = 0xFF };

        /// <summary>
        /// Ids are sent as ints: MovementUpdate is 0 and each later member adds one (PrimaryAttack
        /// 2, Rage 11, Upgrade 15, Bashed 21). Inserting a member shifts every id after it.
        /// HealthRestored, Stunned, Knockback and Bashed have no case in ProcessAvatarEvent, so
        /// they return true with no effect.
        /// </summary>
        public enum AvatarEvent
        {
            MovementUpdate = 0,
            Turn,
            PrimaryAttack,
            SecondaryAttack,
            SpecialAttack,
            SpecialAttackPrimaryTrigger,
            SpecialAttackSecondaryTrigger,
            TargetPos,
            Death,
            DamageTaken,
            HealthRestored,
            Rage,
            MegaDamage,
            EndGame,
            Teleport,
            Upgrade,
            HazardActivation,
            PrimaryGadget,
            SecondaryGadget,
            Stunned,
            Knockback,
            Bashed
        }

        /// <summary>
        /// Null when there is no AvatarState; otherwise the character's GameConfiguration cast with
        /// 'as', so it is also null when that configuration is not a BossAvatarConfiguration.
        /// </summary>
        public BossAvatarConfiguration Config
        {
            get {
                if(AvatarState == null) {
                    return null;
                }
                return AvatarState.player.character.GameConfiguration as BossAvatarConfiguration; 
            }
        }

        /// <summary>
        /// Starts from the base configuration's geometryPrefab, and an override's geometryPrefab
        /// wins only when it is non-null.
        /// </summary>
        public GameObject StartGeometry
        {
            get {
                if(AvatarState == null) {
                    return null;
                }
                GameObject startGeo = AvatarState.player.character.GameConfiguration.geometryPrefab; 
                if(AvatarState.player.character.ConfigurationOverride != null)
                {
                    BossAvatarConfigurationOverride overrideConfig = AvatarState.player.character.ConfigurationOverride as BossAvatarConfigurationOverride;
                    if(overrideConfig.geometryPrefab != null)
                    {
                        startGeo = overrideConfig.geometryPrefab; 
                    }
                }
                return startGeo;
            }
        }

        /// <summary>
        /// Same rule as StartGeometry, but starting from Config.upgradedGeometry and the override's
        /// upgradedGeometry.
        /// </summary>
        public GameObject UpgradedGeometry
        {
            get {
                if(AvatarState == null) {
                    return null;
                }
                GameObject upgradedGeo = Config.upgradedGeometry;
                if(AvatarState.player.character.ConfigurationOverride != null)
                {
                    BossAvatarConfigurationOverride overrideConfig = AvatarState.player.character.ConfigurationOverride as BossAvatarConfigurationOverride;
                    if(overrideConfig.upgradedGeometry != null)
                    {
                        upgradedGeo = overrideConfig.upgradedGeometry; 
                    }
                }
                return upgradedGeo;
            }
        }

        /// <summary>
        /// Header only groups these serialized values in the Unity inspector.
        /// </summary>
        [Header("Camera")]
        public float camHeight;
        public float camDistance;
        public float camFov;
        public float camAngle;
        public float camLookUpAngle;
        public float camLookDownAngle;
        public float camVerticalAngleRetreat;
        public float camVerticalInputScalar;

        [Header("Movement")]
        public float turnDegrees = 10.0f;

        /// <summary>
        /// After LoadAvatar these hold the instances returned by AddItem, not the prefab
        /// components. They stay unset when the configuration has no gadget or the prefab has no
        /// Gadget component.
        /// </summary>
        public Gadget HazardActivator {
            get;
            set;
            }

        public Gadget PrimaryGadget {
            get;
            set;
            }

        public Gadget SecondaryGadget {
            get;
            set;
            }

        /// <summary>
        /// Set only on the local player's upgrade path in UpgradeRoutine and cleared when that
        /// routine ends. While set, ControllerEventHandler drops primary, secondary and special
        /// attack presses.
        /// </summary>
        bool _upgradePending;
        /// <summary>
        /// Last rage state reported, so Rage events fire only on a change; it starts false, so the
        /// first event can only be rage turning on.
        /// </summary>
        bool _lastRagingEvent;

        // --------------------------------------------------------------------
        protected override void Awake()
        {
            // Base setup runs before the static reference is published.
            base.Awake();

            instance = this;
        }

        // --------------------------------------------------------------------
        protected override void OnDestroy()
        {
            base.OnDestroy();

            instance = null;
        }

        // --------------------------------------------------------------------
        public override void LoadAvatar(params object[] data)
        {
            // UnloadAvatar runs before anything is built. data must hold at least one element
            // whose first entry is a boxed int: an empty array or another type throws.
            UnloadAvatar();

            type = (int)data[0];

            bool isUpgraded = false; 

            // The second entry is optional and must be a boxed bool when present. Example:
            // LoadAvatar(2, true) sets type 2 and attaches UpgradedGeometry, while LoadAvatar(2)
            // uses StartGeometry.
            if(data.Length > 1)
            {
                isUpgraded = (bool)data[1]; 
            }

            _geometry = AvatarGeometry.CreateAndAttachGeometry( isUpgraded? UpgradedGeometry :StartGeometry, this);
            _geometry.Setup(Config);

            // Each configured prefab's AvatarBehaviour component is added; whatever GetComponent
            // returns is passed to AddBehaviour.
            foreach(GameObject behaviourRef in Config.avatarBehaviours)
            {                 
                AvatarBehaviour avatarBehaviour = behaviourRef.GetComponent<AvatarBehaviour>();

                AddBehaviour(avatarBehaviour); 
            }

            _hud = AvatarHud.CreateHud(Config, this);

            // For the weapon and each gadget, the component is first read from the configured
            // prefab and then replaced by the cast result of AddItem(..., -1), so the property
            // ends up holding what AddItem returned.
            if (Config.weapon)
            {
                Weapon = Config.weapon.GetComponent<AvatarWeapon>();

                if (Weapon)
                {
                    Weapon = (AvatarWeapon)AddItem(Weapon, -1);
                }
            }

            if (Config.hazardActivator)
            {
                HazardActivator = Config.hazardActivator.GetComponent<Gadget>();

                if (HazardActivator)
                {
                    HazardActivator = (Gadget)AddItem(HazardActivator, -1);
                }
            }

            if (Config.primaryGadget)
            {
                PrimaryGadget = Config.primaryGadget.GetComponent<Gadget>();

                if (PrimaryGadget)
                {
                    PrimaryGadget = (Gadget)AddItem(PrimaryGadget, -1);
                }
            }

            if (Config.secondaryGadget)
            {
                SecondaryGadget = Config.secondaryGadget.GetComponent<Gadget>();

                if (SecondaryGadget)
                {
                    SecondaryGadget = (Gadget)AddItem(SecondaryGadget, -1);
                }
            }

            // Sounds are set up last, so base.LoadAvatar runs only after geometry, behaviours, HUD
            // and items exist.
            SetupSounds(Config.geometrySounds);

            base.LoadAvatar(data); 
        }
        // --------------------------------------------------------------------
        protected override void OnTimerTick(float time)
        {
            // Nothing happens on ticks outside the match countdown.
            if(GameManagers.Match.GetState() == MatchManager.State.COUNTDOWN)
            {
                float roundedTime = Mathf.RoundToInt(time);

                // The greet animation fires only when time equals exactly 3, and only for the
                // controlling, human, local player.
                if(time == 3 && AvatarState.isController && AvatarState.player.character.RoomPlayer.IsHuman() &&
                    GameManagers.Room.IsLocal(AvatarState.player.character.RoomPlayer))
                {
                       TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Greet); 
                }

                if(_avatarState.isMaster)
                {
                    // Upgrades are fired early so that the boss can get an idea what upgrades he is getting. 
                    // If the upgrade time arrives before the boss spins, the upgrades will be activated on sync.
                    (_avatarState as BossAvatarState)._BossPresetupUpgrade();
                }
            }
        }

        /// <summary>
        /// The base handler runs first, then only Rage changes are examined. Example: when IsRaging
        /// turns from false to true, one Rage(true) event fires, and later rage changes while still
        /// raging fire nothing. The event goes straight to ProcessAvatarEvent, so it does not
        /// update lastEventSuccess.
        /// </summary>
        public override void ResourceChangedHandler(AvatarState avatarState, AvatarState.Resource resource, float previous, float current, float max)
        {
            // Let parent handle it first
            base.ResourceChangedHandler(avatarState, resource, previous, current, max);

            if (resource == AvatarState.Resource.Rage)
            {
                if(_avatarState.IsRaging != _lastRagingEvent)
                {
                    _lastRagingEvent = _avatarState.IsRaging;

                    if(_avatarState.IsRaging)
                    {
                        ProcessAvatarEvent((int)AvatarEvent.Rage, BoolEventData.c_True);
                    }
                    else
                    {
                        ProcessAvatarEvent((int)AvatarEvent.Rage, BoolEventData.c_False);
                    }   
                }
            }
        }

        // --------------------------------------------------------------------
        public override void ControllerEventHandler(int eventId, IEventData data)
        {
            // Any return in this method drops the input without reaching TriggerAvatarEvent.
            // Events with no case below, such as MovementUpdate, Turn or TargetPos, pass straight
            // through once CheckBehaviourSanity succeeds.
            AvatarEvent avatarEvent = (AvatarEvent)eventId; 

            if(!CheckBehaviourSanity(eventId)){
                return; 
            }

            switch (avatarEvent)
            {
                // Only a press passes, and only with a weapon and no pending upgrade. The weapon's
                // current action is stopped first if Attack may interrupt it; otherwise the press
                // is dropped. A release is always dropped.
                case AvatarEvent.PrimaryAttack:
                    if(((BoolEventData)data).value)
                    {
                        if(_weapon != null && !_upgradePending)
                        {
                            if(_weapon.CanBeInterruptedBy((int)BossWeapon.WeaponAction.Attack))
                            {
                                _weapon.Stop(); 
                            }
                            else
                            {
                                return; 
                            }
                        }
                        else
                        {
                            return; 
                        }
                    }
                    else
                    {
                        return; 
                    }
                    break;
                // Unlike the primary attack, a release (or a press during a pending upgrade) is
                // not simply ignored. It aborts the running SecondaryAttack action and then drops
                // the event.
                case AvatarEvent.SecondaryAttack:
                    if(_weapon != null)
                    {
                        if(((BoolEventData)data).value && !_upgradePending)
                        {
                            if(_weapon.CanBeInterruptedBy((int)BossWeapon.WeaponAction.SecondaryAttack))
                            {
                                _weapon.Stop(); 
                            }
                            else
                            {
                                return; 
                            }
                        }
                        else
                        {
                            _weapon.AbortAction((int)BossWeapon.WeaponAction.SecondaryAttack); 
                            return; 
                        }                        
                    }
                    else
                    {
                        return; 
                    }
                    break;
                // A gadget event passes only on a press with the gadget present and CanBeUsed
                // true. SecondaryGadget below uses the same rule.
                case AvatarEvent.PrimaryGadget:
                    if(!((BoolEventData)data).value || PrimaryGadget == null)
                    {
                        return; 
                    }

                    if(!PrimaryGadget.CanBeUsed)
                    {
                        return;
                    }
                    break;
                case AvatarEvent.SecondaryGadget:
                    if(!((BoolEventData)data).value || SecondaryGadget == null)
                    {
                        return; 
                    }

                    if(!SecondaryGadget.CanBeUsed)
                    {
                        return;
                    }

                    break;
                // Same rule as PrimaryAttack, but checked against the SpecialAttack action.
                case AvatarEvent.SpecialAttack:
                {
                    if(_weapon != null && !_upgradePending)
                    {
                        if (((BoolEventData)data).value)
                        {
                            if(_weapon.CanBeInterruptedBy((int)BossWeapon.WeaponAction.SpecialAttack))
                            {
                                _weapon.Stop(); 
                            }
                            else
                            {
                                return; 
                            }
                        }
                        else
                        {
                            return; 
                        }
                    }
                    else
                    {
                        return; 
                    }
                    break;
                }
                // Passes only on a press with the hazard activator present and usable.
                case AvatarEvent.HazardActivation:
                    if(!((BoolEventData)data).value)
                    {
                        return;
                    }

                    if(HazardActivator == null)
                    {
                        return; 
                    }

                    if(!HazardActivator.CanBeUsed)
                    {
                        return; 
                    }
                    break;
            }

            // Pass condition so trigger server. 
            TriggerAvatarEvent(eventId, data);
        }

        // --------------------------------------------------------------------
        protected override void TriggerAvatarEvent(int eventId, IEventData data)
        {
            // After the base call, the event is applied locally at once. BossController.instance
            // must exist here, since the result is written to it.
            base.TriggerAvatarEvent(eventId, data);

            // This is a behaviour update from a controller and needs to return values back
            // to determine if the result should actually go through. 
            BossController.instance.lastEventSuccess = ProcessAvatarEvent(eventId, data); 
            
        }

        // --------------------------------------------------------------------
        public override bool ProcessAvatarEvent(int eventId, IEventData data)
        {
            // Returns false when CheckBehaviourSanity (called with true) refuses the event, when a
            // weapon event has no weapon, or when MegaDamage is blocked. Every other case,
            // including ids with no case, returns true.
            if(!CheckBehaviourSanity(eventId, true)){
                return false;
            }

            AvatarEvent avatarEvent = (AvatarEvent)eventId;

            switch (avatarEvent)
            {
            // Movement and turn data are passed unchanged to the geometry's animation events.
            case AvatarEvent.MovementUpdate:
                {
                    TriggerAnimationEvent((int)BossGeometry.AnimationEvent.VelocityUpdate, data);
                    break;
                }
            case AvatarEvent.Turn:
                {
                    TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Turn, data);
                    break;
                }
            // Each weapon event plays the weapon action of the same name, except PrimaryAttack,
            // which plays WeaponAction.Attack.
            case AvatarEvent.SpecialAttack:
                {
                    if(_weapon)
                    {
                        _weapon.PlayAction((int)BossWeapon.WeaponAction.SpecialAttack);
                    }
                    else
                    {
                        return false;
                    }
                    break;
                }
            case AvatarEvent.SpecialAttackPrimaryTrigger:
                {
                    if(_weapon)
                    {
                        _weapon.PlayAction((int)BossWeapon.WeaponAction.SpecialAttackPrimaryTrigger);
                    }
                    else
                    {
                        return false;
                    }
                    break;
                }
            case AvatarEvent.SpecialAttackSecondaryTrigger:
                {
                    if(_weapon)
                    {
                        _weapon.PlayAction((int)BossWeapon.WeaponAction.SpecialAttackSecondaryTrigger);
                    }
                    else
                    {
                        return false;
                    }
                    break;
                }
            case AvatarEvent.PrimaryAttack:
                {
                    if(_weapon)
                    {
                        _weapon.PlayAction((int)BossWeapon.WeaponAction.Attack);
                    }
                    else
                    {
                        return false;
                    }
                    break;
                }
            case AvatarEvent.SecondaryAttack:
                {
                    if(_weapon)
                    {
                        _weapon.PlayAction((int)BossWeapon.WeaponAction.SecondaryAttack);
                    }
                    else
                    {
                        return false;
                    }
                    break;
                }
            case AvatarEvent.HazardActivation:
                {
                    // A missing hazard activator is not treated as a failure: the event still
                    // returns true.
                    if(HazardActivator)
                    {
                        HazardActivator.PlayAction((int)Gadget.Actions.Use);
                    }
                    break;
                }
            case AvatarEvent.TargetPos:
                {
                    // data must be a Vector3EventData. The weapon aims only if it exists, but the
                    // TargetPos animation fires either way.
                    if(_weapon)
                    {
                         _weapon.Target(((Vector3EventData)data).value);
                    }
                    TriggerAnimationEvent((int)BossGeometry.AnimationEvent.TargetPos, data);
                    break;
                }
            case AvatarEvent.Death:
                {
                    TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Die);
                    break;
                }
            case AvatarEvent.DamageTaken:
                {
                    Geometry.TakeDamage();
                    break;
                }
            case AvatarEvent.Rage:
                {
                    // The incoming value is passed on as the shared true or false BoolEventData
                    // constant.
                    if(((BoolEventData)data).value)
                    {
                        TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Rage, BoolEventData.c_True);
                    }
                    else
                    {
                        TriggerAnimationEvent((int)BossGeometry.AnimationEvent.Rage, BoolEventData.c_False);
                    }
                    break;
                }
            case AvatarEvent.SecondaryGadget:
                {
                    // Unlike HazardActivation, the gadget is called directly;
                    // ControllerEventHandler forwards these events only when the gadget is set.
                    SecondaryGadget.PlayAction((int)Gadget.Actions.Use);
                    break;
                }
            case AvatarEvent.PrimaryGadget:
                {
                    PrimaryGadget.PlayAction((int)Gadget.Actions.Use);
                    break;
                }
            case AvatarEvent.Teleport:
                {
                    // With no teleport behaviour attached, the event does nothing and still
                    // returns true.
                    AvatarBehaviour behaviour = GetBehaviour(typeof(BossBehaviour_Teleport));

                    if(behaviour)
                    {
                        behaviour.Play(data); 
                    }
                    break;
                }
            case AvatarEvent.Upgrade:
                {
                    // Returns true as soon as the coroutine starts, before the upgrade has
                    // finished.
                    StartCoroutine(UpgradeRoutine(eventId, data)); 
                    break;
                }
            case AvatarEvent.MegaDamage:
                {

                    // A false value does nothing and returns true. On true, the event is refused
                    // when there is no MegaDamage behaviour or the weapon is playing
                    // SpecialAttack; otherwise the weapon is stopped, the behaviour plays, and the
                    // local player sets the Incapacitate result.
                    if(((BoolEventData)data).value)
                    {
                        AvatarBehaviour behaviour = GetBehaviour(typeof(BossBehaviour_MegaDamage));

                        if(behaviour)
                        {
                            if(_weapon)
                            {
                                if(_weapon.IsActionPlaying((int)BossWeapon.WeaponAction.SpecialAttack))
                                {
                                    return false; 
                                }

                                _weapon.Stop(); 
                            }
                            
                            behaviour.Play(data);
                            if(IsLocalPlayer)
                            {
                                AvatarState.SetResult(AvatarState.StateEvents.Incapacitate, true);  
                            }
                            
                        }
                        else
                        {
                            return false; 
                        }
                    }
                    break;
                }
            case AvatarEvent.EndGame:
                {
                    // Behaviours and items are stopped before the end-game animation plays.
                    StopAllBehaviours();
                    StopAllItems();
                    
                    TriggerAnimationEvent((int)BossGeometry.AnimationEvent.EndGame, BoolEventData.c_True);
                    break;
                }
            }

            return true; 
        }
 
        // --------------------------------------------------------------------
        IEnumerator UpgradeRoutine(int eventId, IEventData data)
        {
            // The local player with an upgrade behaviour sets _upgradePending, waits frame by
            // frame until the weapon and every behaviour stop playing, then sets the Upgrade
            // result. Other players stop the weapon at once instead. Both paths then play the
            // upgrade behaviour and clear the flag.
            AvatarBehaviour upgradeBehaviour = GetBehaviour(typeof(BossBehaviour_Upgrade));

            if(IsLocalPlayer) 
            {
                if(upgradeBehaviour)
                {
                    _upgradePending = true;

                    // wait until the upgrade processes are all done before proceeding
                    if(_weapon)
                    {
                        while(_weapon.IsPlaying())
                        {
                            yield return null;
                        }
                    }

                    // The check repeats once per frame and always yields at least once, even when
                    // no behaviour is playing on the first check.
                    bool behavioursPlaying = true;

                    while(behavioursPlaying)
                    {
                        behavioursPlaying = false; 

                        // The scan stops at the first playing behaviour, since one is enough to
                        // keep waiting.
                        for(int i = 0; i < _behaviours.Count; ++i)
                        {
                            if(_behaviours[i].IsPlaying)
                            {
                                behavioursPlaying = true; 
                                break; 
                            }
                        }
                        yield return null; 
                    }                

                    AvatarState.SetResult(AvatarState.StateEvents.Upgrade, true); 
                }
            }
            else
            {
                if(_weapon)
                {
                    _weapon.Stop(); 
                }
            }

            // Master can start the upgrade before local players. 
            if(upgradeBehaviour)
            {
                // When no upgrade behaviour is attached, only the flag is cleared.
                upgradeBehaviour.Play(data); 
            }
            _upgradePending = false; 
        }

        // --------------------------------------------------------------------
        public override bool ChangeGeometry(GameObject geometryPrefab, bool silent)
        {
            // The new geometry is created and set up before OnGeometryChanged receives the old
            // one, and the old object is destroyed last so the handler can still read it. Always
            // returns true.
            BossGeometry oldGeo = _geometry as BossGeometry; 
            _geometry = AvatarGeometry.CreateAndAttachGeometry(geometryPrefab, this);
            _geometry.Setup(Config);
            _geometry.OnGeometryChanged(oldGeo, silent);
            Destroy(oldGeo.gameObject);

            return true; 
        }
    }
}
