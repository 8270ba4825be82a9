/*
 * Drives a hero avatar: it loads the geometry, behaviours, weapon, gadget and ability item from
 * the character's configuration and routes input events to them. Input arrives through
 * ControllerEventHandler, which checks each event against the current state of the weapon and
 * gadgets and then against the behaviours' sanity check. A passing event goes to
 * TriggerAvatarEvent, which forwards it to the base class and then runs ProcessAvatarEvent.
 * ProcessAvatarEvent plays the matching weapon action, gadget or behaviour and returns whether it
 * handled the event, and that result is stored on the controller as lastEventSuccess. Respawn runs
 * as a coroutine that moves the local hero to a spawn point before marking it alive.
 */
using System.Collections;
using PlayFab.ClientModels;
using TalviNix.Assets;
using TalviNix.Progression;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class HeroAvatar : Avatar
    {
        /// <summary>
        /// Values are cast to and from int event ids. VelocityUpdate is fixed at 0 and the rest
        /// follow in declaration order, so inserting or reordering a member changes the id of every
        /// later event.
        /// </summary>
        public enum AvatarEvent
        {
            #region Timed Events

            VelocityUpdate=0,

            #endregion
            #region Actions

            Evade,
            PrimaryAttack,
            SecondaryAttack,
            SpecialAttack,
        
            #endregion
            #region HP

            Death,
            Respawn,
            Invulnerability,
            DamageTaken,
            HealthRestored,
            MegaDamage,
            EndGame,

            #endregion
            #region Utility
            Translate,
            Teleport,
            SuperMegaDamage,
            #endregion
            #region Animation Events

            ComboPhase,

            #endregion
            #region Abilities

            AbilityActivation,

            #endregion
            #region Prematch Event
            
            Initialise,

            #endregion
        }
        
        /// <summary>
        /// Tested against the character description's abilityFlags bit mask; Base is bit 0, and All
        /// sets the low eight bits.
        /// </summary>
        [System.Flags]
        public enum Abilites
        {
            Base = 1 << 0,
            All = 255
        }

        public GameFxAssetReference respawn;

        /// <summary>
        /// Kept so that a new Respawn event can stop a routine that is still running before it
        /// starts another.
        /// </summary>
        protected Coroutine _respawnRoutine;

        private HeroController _controller;

        /// <summary>
        /// Returns the configuration's alternate geometry for index 0 under the character's
        /// customization. A configuration override with a geometryPrefab replaces that choice. With
        /// no avatar state the property returns null.
        /// </summary>
        public GameObject  StartGeometry
        {
            get 
            {
                if (AvatarState == null)
                    return null;
                
                var alternateGeo = AvatarState.player.character.GameConfiguration.GetAlternateGeometry(0, AvatarState.player.character.Customization);
                
                // Check for overriden geometry!
                if (AvatarState.player.character.ConfigurationOverride != null)
                {
                    var overrides = AvatarState.player.character.ConfigurationOverride;
                    if (overrides.geometryPrefab != null)
                        alternateGeo = overrides.geometryPrefab;
                }
                
                return alternateGeo;
            }
        }
        public Gadget SelectableGadget { get; set; }
        public Gadget AbilityItem      { get; set; }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void LoadAvatar(params object[] data)
        {
            // Clears any previously loaded avatar so that loading can run again on the same
            // object.
            UnloadAvatar();
            
            // data[0] must be a boxed int; a value of any other type throws on the unboxing cast.
            type = (int) data[0];

            var gConfig = AvatarState.player.character.GameConfiguration as HeroAvatarConfiguration;

            _geometry = AvatarGeometry.CreateAndAttachGeometry(StartGeometry, this);
            _geometry.Setup(gConfig);

            foreach (var abGO in gConfig.avatarBehaviours)
            {
                AddBehaviour(abGO.GetComponent<AvatarBehaviour>());
            }
    
            var parameters = AvatarState.player.character.Parameters as HeroParameters;
            
            // Only the local player gets a controller; on other avatars _controller stays unset.
            if (IsLocalPlayer)
            {
                _controller            = HeroController.Get(PlayerCharacter);
                _controller.Direction = Vector3.back;
            }

            if (gConfig.weapon)
            {
                Weapon = gConfig.weapon.GetComponent<AvatarWeapon>();

                if (Weapon)
                {
                    // Weapon is reassigned to the value AddItem returns, and later code uses that
                    // reference.
                    Weapon = (AvatarWeapon) AddItem(Weapon, -1);
                }
            }

            SetupSounds(gConfig.geometrySounds);
            
            var gadget = gConfig.GetGadget(AvatarState.player.character.Description.gadgetId);
            if (gadget)
            {
                AddItem(gadget);
            }   
            
            // The ability item is added only when bit 0 of abilityFlags is set and the
            // configuration provides one. For example, flags 3 pass the test and flags 2 do not.
            if((AvatarState.player.character.Description.abilityFlags & (int)Abilites.Base) > 0 && gConfig.abilityItem)
            {
                AbilityItem =  gConfig.abilityItem.GetComponent<Gadget>();
                if (AbilityItem)
                {
                    AbilityItem = (Gadget) AddItem(AbilityItem);
                }
            }
            
            // Behaviours are configured after all items are added. The parameters are cast with
            // as, so they are null if they are not HeroParameters.
            ConfigureBehaviours(parameters);
            
            _hud       = AvatarHud.CreateHud(gConfig, this);

            // The base load runs last, once geometry, items and HUD exist.
            base.LoadAvatar();
        }

        protected override void OnTimerTick(float time)
        {
            // During the match countdown, a controlled human hero plays the greet animation when
            // the timer value equals exactly 4.
            if (GameManagers.Match.GetState() == MatchManager.State.COUNTDOWN)
            {
                var timeInMS = Mathf.RoundToInt(time);
                if (time == 4f && 
                    AvatarState.isController && 
                    AvatarState.player.character.RoomPlayer.IsHuman())
                {
                    TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Greet, null);
                }
            }
        }
        
        public override void ControllerEventHandler(int eventId, IEventData data)
        {
            var id = (AvatarEvent) eventId;

            // Reset first, so an event rejected by any check below leaves lastEventSuccess false;
            // only a processed event sets it again.
            _controller.lastEventSuccess = false;
            
            switch (id)
            {
                case AvatarEvent.AbilityActivation:
                    // Activation goes ahead only with a true value and an idle, usable ability
                    // item, and only while weapon action 3 is not playing.
                    if (AbilityItem == null || AbilityItem.IsPlaying() || !AbilityItem.CanBeUsed || !((BoolEventData)data).value)   return;
                    if (_weapon != null && _weapon.IsActionPlaying(3))  return;
                    
                    if (SelectableGadget != null && AbilityItem != null)
                    {
                        // A playing selectable gadget is stopped when the ability item cannot be
                        // interrupted by that gadget's rage level cast to int.
                        if (SelectableGadget.IsPlaying() && !AbilityItem.CanBeInterruptedBy((int)((Gadget_RageActivator)SelectableGadget).rageLevel))
                        {
                            SelectableGadget.Stop();
                        }
                    }
                    break;
                case AvatarEvent.PrimaryAttack:
                    if (_weapon == null)                                                return;
                    // The weapon must be interruptible by action 0 for a true value or action 1
                    // for false, the same actions ProcessAvatarEvent plays.
                    if (!_weapon.CanBeInterruptedBy(((BoolEventData)data).value ? 0 : 1))      return;
                    break;
                case AvatarEvent.SecondaryAttack:
                    if (_weapon == null)                                                return;
                    
                    // Same gate as the primary attack, using actions 5 and 6.
                    if (!_weapon.CanBeInterruptedBy(((BoolEventData)data).value ? 5 : 6))      return;
                    break;
                case AvatarEvent.SpecialAttack:
                    // Needs a true value and an idle, usable selectable gadget.
                    if (!((BoolEventData)data).value || SelectableGadget == null)       return;
                    if (SelectableGadget.IsPlaying() || !SelectableGadget.CanBeUsed)    return;

                    if (SelectableGadget != null && AbilityItem != null)
                    {
                        if (AbilityItem.IsPlaying() && !AbilityItem.CanBeInterruptedBy((int)((Gadget_RageActivator)SelectableGadget).rageLevel))
                        {
                            AbilityItem.Stop();
                        }
                    }
                    
                    // A running weapon action 0 is cut before the special attack starts.
                    if (_weapon != null && _weapon.IsActionPlaying(0))
                    {
                        _weapon.StopAction(0);
                    }

                    break;
                case AvatarEvent.Evade:
                    // Evading is refused while weapon action 3 or 2 is playing.
                    if (_weapon != null && (_weapon.IsActionPlaying(3) || _weapon.IsActionPlaying(2)))  return;
                    break;
            }

            // Behaviours are checked after the item gates; a false result drops the event without
            // triggering it.
            if (!CheckBehaviourSanity(eventId))
            {
                return;
            }

            TriggerAvatarEvent((int) id, data);
        }
        
        protected override void TriggerAvatarEvent(int eventId, IEventData data)
        {
            base.TriggerAvatarEvent(eventId, data);
            
            // The controller records whether processing handled the event.
            _controller.lastEventSuccess = ProcessAvatarEvent(eventId, data);
        }
        
        public override bool ProcessAvatarEvent(int eventId, IEventData data)
        {
            var id = (AvatarEvent) eventId;
            
            if (!CheckBehaviourSanity(eventId, true))
            {
                return false;
            }
            
            switch (id)
            {
                case AvatarEvent.VelocityUpdate:
                    TriggerAnimationEvent((int)AvatarEvent.VelocityUpdate, data);
                    break;
                case AvatarEvent.AbilityActivation:
                    // Only the local player plays the ability item's action here.
                    if (IsLocalPlayer && AbilityItem) 
                    {
                        AbilityItem.PlayAction(0);
                    }
                    break;
                case AvatarEvent.SecondaryAttack:
                    if (_weapon)
                    {
                        if (((BoolEventData) data).value)
                        {
                            _weapon.PlayAction(5);
                        }
                        else
                        {
                            _weapon.PlayAction(6);
                        }
                    }
                    else return false;

                    break;
                case AvatarEvent.SpecialAttack:
                    if(SelectableGadget)
                    {
                        SelectableGadget.PlayAction(0);
                    }
                    else return false;

                    break;
                case AvatarEvent.PrimaryAttack:
                    if (_weapon)
                    {
                        if (((BoolEventData) data).value)
                        {
                            _weapon.PlayAction(0);
                        }
                        else
                        {
                            _weapon.PlayAction(1);
                        }
                    }
                    else return false;
                    break;
                case AvatarEvent.Death:
                    // Every item is stopped before the death animation plays. On the local player
                    // the controller is also marked not alive and its rigidbody velocity is
                    // zeroed.
                    foreach (var kvp in _items)
                    {
                        kvp.Value.Stop();
                    }

                    if (IsLocalPlayer)
                    {
                        _controller.Alive = false;
                        _controller.MyRigidbody.velocity = Vector3.zero;
                    }

                    TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Die, null);
                    break;
                case AvatarEvent.Respawn:

                    // Stopping an earlier routine keeps two respawns from interleaving their
                    // waits.
                    if (_respawnRoutine != null)
                        StopCoroutine(_respawnRoutine);

                    _respawnRoutine = StartCoroutine(_RespawnRoutine());

                    break;
                case AvatarEvent.Invulnerability:
                    TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Invulnerability, data);
                    break;
                case AvatarEvent.DamageTaken:
                    Geometry.TakeDamage();
                    TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Damage, data);
                    break;
                case AvatarEvent.EndGame:
                    var matchData = data as BoolEventData;
                    // Data that is not a BoolEventData counts as handled with no effect.
                    if (matchData == null) return true;

                    // The animation plays only when value equals isController. For example, false
                    // on a non-controller plays it, while false on the controller does not. Only
                    // the controller also stops its gadgets.
                    if (matchData.value == AvatarState.isController)
                    {
                        TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.EndGame, BoolEventData.c_True);

                        if (AvatarState.isController && SelectableGadget)
                        {
                            SelectableGadget.Stop();
                        }

                        if (AvatarState.isController && AbilityItem)
                        {
                            AbilityItem.Stop();
                        }
                    }

                    break;
                case AvatarEvent.Evade:
                    // Weapon actions 0 and 5 are stopped before the evade behaviour plays; without
                    // an evade behaviour the event fails.
                    if (_weapon != null && _weapon.IsActionPlaying(0))
                    {
                        _weapon.StopAction(0);
                    }

                    if (_weapon != null && _weapon.IsActionPlaying(5))
                    {
                        _weapon.StopAction(5);
                    }
                    
                    var evadeBehaviour = GetBehaviour(typeof(HeroBehaviour_Evade));
                    if(evadeBehaviour)
                    {
                        evadeBehaviour.Play(data);
                    }
                    else return false;

                    break;
                case AvatarEvent.MegaDamage:
                    if (_weapon != null && _weapon.IsPlaying())
                    {
                        _weapon.Stop();
                    }
                    
                    var megaDamageBehaviour = GetBehaviour(typeof(HeroBehaviour_MegaDamage));
                    if (megaDamageBehaviour)
                    {
                        megaDamageBehaviour.Play(data);
                    }
                    else return false;
                    break;
                case AvatarEvent.SuperMegaDamage:
                    // Unlike MegaDamage, this also stops the selectable gadget before playing the
                    // same mega-damage behaviour.
                    if (_weapon != null && _weapon.IsPlaying())
                    {
                        _weapon.Stop();
                    }

                    if (SelectableGadget != null)
                    {
                        SelectableGadget.Stop();
                    }
                    
                    megaDamageBehaviour = GetBehaviour(typeof(HeroBehaviour_MegaDamage));
                    
                    if (megaDamageBehaviour)
                    {
                        megaDamageBehaviour.Play(data);
                    }
                    else return false;
                    break;
                case AvatarEvent.Teleport:
                    var teleportBehaviour = GetBehaviour(typeof(HeroBehaviour_Teleport));
                    if(teleportBehaviour)
                    {
                        teleportBehaviour.Play(data);
                    }
                    else return false;
                    
                    break;
                case AvatarEvent.Translate:
                    var translateBehaviour = GetBehaviour(typeof(HeroBehaviour_Translate));
                    if(translateBehaviour)
                    {
                        translateBehaviour.Play(data);
                    }
                    else return false;
                    
                    break;
                case AvatarEvent.ComboPhase:
                    // Only remote avatars forward the combo level to geometry. The data is cast
                    // with as, so it is null when it is not an IntEventData.
                    if (!IsLocalPlayer)
                    {
                        Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.ComboLevel, data as IntEventData);
                    }
                    break;
            }

            // Unlisted events, and cases that found what they needed, report success.
            return true;
        }

        private IEnumerator _RespawnRoutine()
        {
            if (IsLocalPlayer)
            {
                // Only the local player moves. It plays the respawn effect for everyone with the
                // current position, the spawn point and the player colour, then places the
                // controller at the spawn point and calls LookAtBoss.
                var spawnPoint = GameManagers.Match.Mode.GetSpawnPoint(AvatarState.player).transform.position;

                var color      = AvatarState.player.character.RoomPlayer.Description.color.ToVector3();
                
                GameManagers.Fx.Play(
                    FxTarget.Everyone, 
                    respawn,
                    new GameFxManager.PlayFxData(AvatarState.Id, new []{_controller.transform.position, spawnPoint, color}),
                    out var fxId);
                
                _controller.transform.position = spawnPoint;
                _controller.LookAtBoss();
            }
            
            // Every avatar waits 0.5 s before the respawn animation. The local hero waits another
            // 0.5 s, about one second in all, before being marked alive.
            yield return new WaitForSeconds(0.5f);

            TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Respawn, BoolEventData.c_True);
            
            if (IsLocalPlayer)
            {
                yield return new WaitForSeconds(0.5f);
                
                _controller.Alive = true;
            }
        }
    }
}
