/*
 * Runs a placed trap actor that arms after a delay, blocks movement and projectiles while active,
 * and can release a damaging smoke cloud. The master side loads its config, sets hit points and
 * wiring, then runs ArmingRoutine, which activates the damage receiver and starts the expiry
 * timer. Smoke, state changes and hit-point updates go through control events that _OnControlEvent
 * handles, so the master and slave copies use the same geometry calls. A static counter shared by
 * all instances gates arming against a configured maximum. Damage lowers hit points, and death may
 * trigger smoke before Death schedules despawn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TalviNix
{
    public class GanjaBombActor : TargetableActor
    {
        [HeaderAttribute("References")]
        public DamageReceiver damageReceiver;
        /// <summary>
        /// Used only for its component reference here; movement is not driven in this file.
        /// </summary>
        public Rigidbody rb;
        /// <summary>
        /// Smoke-cloud damage area. It stays inactive until ActivateSmokeEffect enables it on the
        /// master, and slave copies destroy its object.
        /// </summary>
        public DamageArea modifierTrigger;
        public GameObject blocker;
        public GameObject navMeshObstacle;
        [SpaceAttribute]
        public LayerMask detractorLayerMask;
        public GameFxAssetReference  smokeHitFx;

        /// <summary>
        /// Its name keys the AbilityItemParams_SmokeTraps lookup in MatchMode.Parameters on both
        /// master and slave.
        /// </summary>
        public Assets.DataAssetReference parameters;

        [SpaceAttribute]
        public Assets.DataAssetReference[] ignoredModifiers;

        /// <summary>
        /// Modifier ids resolved from ignoredModifiers in OnStartMaster; _OnModifierValidation
        /// rejects any id in this set.
        /// </summary>
        private HashSet<int> _ignoredModifiers = new HashSet<int>();

        /// <summary>
        /// Control event id that ActivateSmokeEffect uses to route smoke through _OnControlEvent.
        /// </summary>
        private const int e_smoke = 6;

        /// <summary>
        /// True while a smoke cloud is running on the master. It blocks a second cloud until
        /// _SmokeDisablerRoutine clears it.
        /// </summary>
        private bool _exploded = false;
        /// <summary>
        /// Set once the Active state has raised the wall, so repeated Active events (for example
        /// resyncs) do not erect it again.
        /// </summary>
        private bool _erected = false;

        private AvatarState _owner;
        private Coroutine _expireRoutine;
        private AbilityItemParams_SmokeTraps _config;
        /// <summary>
        /// Shared across every instance. Awake and ArmingRoutine raise it; master Death and
        /// OnDestroy lower it. ArmingRoutine compares it with totalMaxShroomCount.
        /// </summary>
        private static int s_allShrooms = 0;
        protected override void Awake()
        {
            // Blocker, smoke trigger and damage receiver start disabled so nothing blocks or takes
            // damage before arming.
            base.Awake();
            blocker.SetActive(false);
            modifierTrigger.gameObject.SetActive(false);
            damageReceiver.gameObject.SetActive(false);

            // Projectiles pass through the unarmed trap; ArmingRoutine raises this to Medium.
            damageReceiver.stopProjectilesUpToPriority = DamagePriority.None;
            s_allShrooms++;
        }
        public override void OnStartSlave()
        {
            base.OnStartSlave();
            // Despite the method name, both sides pass through here, so the branch on isMaster
            // splits the work.
            if (isMaster == false)
            {
                _config = MatchMode.Parameters.GetHeroGadget(parameters.name) as AbilityItemParams_SmokeTraps;

                // Slave copies only show geometry, so the damage, smoke and navigation objects are
                // removed.
                Entity.Destroy(damageReceiver.gameObject);
                Entity.Destroy(modifierTrigger.gameObject);
                Entity.Destroy(navMeshObstacle.gameObject);
            }
            else
            {
                // The master keeps the receiver and tags it with this actor's id and team so hits
                // are attributed correctly.
                damageReceiver.OwnerId = Id;
                damageReceiver.TeamId = _actorAttackTarget.GetTeamId();
            }
        }
        public override void OnStartMaster()
        {
            base.OnStartMaster();

            // Damage from the smoke trigger is credited to the owning player's avatar.
            _owner = PlayerEntity.GetPlayerEntity(ownerId).AvatarState;
            _config = MatchMode.Parameters.GetHeroGadget(parameters.name) as AbilityItemParams_SmokeTraps;
            // Config must load before this line and before ArmingRoutine, which reads detonateTime
            // and the other timings.
            _hitPoints = _config.totalActorHitpoints;

            // set up trigger for hurting stuff
            StartCoroutine(ArmingRoutine());
            // hook up animation events to this instance
            (Geometry as GanjaBombGeometry).bombAnimator.GetComponent<AnimatorEventReceiver>().OnAnimatorEvent += OnGeoBombAnimEvent;
            // hook up resync requests.
            GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);

            ((ActorModifierStack) ModifierStack).OnDamageReceivedCallback += OnReceiveDamage;

            // Resolves each referenced modifier name to its numeric id. The loop order does not
            // matter because results go into a set.
            for (int i = ignoredModifiers.Length - 1; i >= 0; i--)
            {
                int modifierId;
                MatchMode.Parameters.GetModifier((string)ignoredModifiers[i], out modifierId);
                _ignoredModifiers.Add(modifierId);
            }

            // Smoke damage is truncated to int, so 12.9 becomes 12.
            modifierTrigger.damage = (int) _config.smokeCloudDamage;
            modifierTrigger.rage = 0;
            modifierTrigger.Owner = Id;
            modifierTrigger.TeamId = AttackTarget.GetTeamId();
            modifierTrigger.OwnerAvatarState = _owner;
            modifierTrigger.damageType = DamageType.Minion;
            // hitFx is captured in the returned delegate and plays on each qualifying hit.
            modifierTrigger.DamageEvent += _GetOnDamageEventHandler((int)smokeHitFx);
        }

        protected override bool _OnModifierValidation(EntityId issuingId, int modifierId)
        {
            // Ignored modifiers are refused before the base checks run.
            if (_ignoredModifiers.Contains(modifierId))
            {
                return false;
            }
            return base._OnModifierValidation(issuingId, modifierId);
        }

        private void _OnResyncReq(IEventData obj)
        {
            // Only an erected, living trap answers, because before that its state has nothing to
            // restore.
            if (_erected && _state != States.Dead)
            {
                StartCoroutine(_ResyncRoutine());
            }
        }
        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
            switch (eventId)
            {
                // State changes arrive here on every copy; Dead tears down and Active raises the
                // wall once.
                case e_state:
                    {
                        States s = (States) ((IntEventData) data).value;
                        if (s == States.Dead)
                        {
                            Death();
                        }
                        else if (s == States.Active)
                        {
                            if (_erected == false)
                            {
                                (Geometry as GanjaBombGeometry).Erect();
                                // The blocker turns on with the wall, so it blocks only after
                                // arming.
                                blocker.SetActive(true);
                                _erected = true;
                            }
                        }
                        break;
                    }
                case e_smoke:
                    {
                        ActivateSmokeEffect();
                        break;
                    }
                case e_hitPoints:
                    {
                        (Geometry as GanjaBombGeometry).lifebar.UpdateLevel(HitPoints / _config.totalActorHitpoints);
                        break;
                    }
            }
        }
        public float OnReceiveDamage(EntityId owner, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None)
        {
            // After death, further hits report 0 damage dealt.
            if (this.State == States.Dead)
            {
                // Sorry, you have no effect on this actor
                return 0;
            }
            GeometryDamageReceived(owner);
            // Hit points may go negative; the full value is still returned as dealt, so 20 hit
            // points taking 50 returns 50.
            HitPoints -= value;
            if (HitPoints <= 0)
            {
                // dead
                State = States.Dead;
                // launch smoke on death if configured
                if (_config.smokeOnDeath)
                {
                    // Smoke is triggered before the expiry coroutine stops, and it still runs
                    // because _exploded is independent of state.
                    _controlEventsChannel.TriggerEvent(e_smoke, null);
                }
                if (_expireRoutine != null)
                {
                    StopCoroutine(_expireRoutine);
                }
            }
            return value;
        }
        private void OnGeoBombAnimEvent(string evName)
        {
            // Fires when the bomb animation's explosion frame is reached, if smoke on expansion is
            // enabled.
            if (evName.Equals("Explosion") && _config.smokeOnExpand)
            {
                _controlEventsChannel.TriggerEvent(e_smoke, null);
            }
        }
        private IEnumerator ExpireRoutine()
        {
            // Started only by ArmingRoutine; Death and lethal damage stop it so it cannot set Dead
            // a second time.
            yield return new WaitForSeconds(_config.expireTime);
            // smoke on expiry if configured
            if (_config.smokeOnExpire)
            {
                _controlEventsChannel.TriggerEvent(e_smoke, null);
            }
            State = States.Dead;
        }
        private IEnumerator ArmingRoutine()
        {
            float time = 0;
            // Counts frame time up to detonateTime. With detonateTime 2 and 60 fps, this takes
            // about 120 frames.
            while (time < _config.detonateTime)
            {
                time += Time.deltaTime;
                yield return null;
            }
            // After the timer, arming waits while the shared count exceeds the maximum or a
            // detractor is nearby. For example, a max of 5 with 6 counted keeps waiting.
            yield return new WaitUntil(() =>  { return s_allShrooms <= _config.totalMaxShroomCount && !IsBossPresent(); });
            damageReceiver.gameObject.SetActive(true);
            // Active goes out as a state change and erects the wall on each copy.
            State = States.Active;
            s_allShrooms++;
             // Hit and modifier callbacks attach only once the trap is armed. OnDestroyActor
             // detaches them.
             damageReceiver.OnDamageReceivedCallback += OnReceiveDamage;
             damageReceiver.OnModifierAddedCallback += _AddModifierHandler;

            damageReceiver.stopProjectilesUpToPriority = DamagePriority.Medium;
            // Any earlier expiry routine is stopped so only one timer runs.
            if (_expireRoutine != null)
            {
                StopCoroutine(_expireRoutine);
            }
            _expireRoutine = StartCoroutine(ExpireRoutine());
        }
        private bool IsBossPresent()
        {
            // Trigger colliders are ignored, so only solid colliders on the detractor layers
            // count.
            return Physics.CheckSphere(transform.position, _config.minBossDistance, detractorLayerMask, QueryTriggerInteraction.Ignore);
        }
        private IEnumerator _SmokeDisablerRoutine()
        {
            // After the cloud duration, the trigger turns off and _exploded resets, so later smoke
            // events can fire again.
            yield return new WaitForSeconds(_config.smokeCloudDuration);
            modifierTrigger.gameObject.SetActive(false);
            _exploded = false;
        }
        private IEnumerator _ResyncRoutine()
        {
            // wait for a random time
            yield return new WaitForSecondsRealtime(Random.Range(0.5f, 1));
            // send re-sync message
            if (_controlEventsChannel != null)
            {
                // The current state is resent as an e_state event, so late copies run the same
                // Active or Dead handling.
                _controlEventsChannel.TriggerEvent(e_state, new IntEventData((int)_state));
            }
        }
        public void ActivateSmokeEffect()
        {
            // if already smoking and it's host ignore this message
            if (isMaster)
            {
                // Only the master owns the damaging trigger, so only it deduplicates and times the
                // cloud; every copy plays the visual smoke.
                if (_exploded)
                {
                    return;
                }
                _exploded = true;

                if (modifierTrigger)
                {
                    modifierTrigger.gameObject.SetActive(true);
                }

                StartCoroutine(_SmokeDisablerRoutine());
            }
            (Geometry as GanjaBombGeometry).Smoke();
        }
        public void Death()
        {
            // Stops expiry so it cannot trigger smoke or set Dead again after death.
            if (_expireRoutine != null)
            {
                StopCoroutine(_expireRoutine);
            }
            if (isMaster)
            {
                // Only the master lowers the shared count and schedules destruction after
                // despawnTime.
                s_allShrooms--;
                DestroyActor(_config.despawnTime);
                damageReceiver.gameObject.SetActive(false);
            }
            // Every copy drops the blocker and hands the despawn timing to the geometry.
            blocker.SetActive(false);
            (Geometry as GanjaBombGeometry).Die(_config.despawnTime);
        }

        protected override void OnDestroy()
        {
            // The events manager may already be gone during teardown, so it is checked before
            // unregistering.
            if (GameManagers.Events)
            {
                GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
            }
            s_allShrooms--;
            base.OnDestroy();
        }
        protected override void _SetupAttackTarget()
        {
            // Links the attack target to this actor and its damage receiver, if the component
            // exists.
            _actorAttackTarget = GetComponent<ActorAttackTarget>();
            if (_actorAttackTarget != null)
            {
                _actorAttackTarget.Setup(this, damageReceiver);
            }
        }
        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();
            // Detaches the callbacks that ArmingRoutine attached.
            damageReceiver.OnDamageReceivedCallback -= OnReceiveDamage;
            damageReceiver.OnModifierAddedCallback -= _AddModifierHandler;
        }
        private DamageTrigger.DamageDelegate _GetOnDamageEventHandler(int hitFx)
        {
            // Returns a handler for smoke-trigger hits. It plays hit fx for human-owned traps
            // hitting owned receivers with positive damage, and always returns false.
            return delegate (DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
            {
                // only for non-bot owners, valid receivers and positive damage
                if (_owner.player.character.RoomPlayer.IsBot() == false && damageReceiver.OwnerId != EntityId.Invalid && damageDealt > 0)
                {
                    GameFxManager.PlayFxData playFxData = new GameFxManager.PlayFxData(
                            _owner.Id,
                            new Vector3[1]
                        );
                    // The fx point is the nearest point on the receiver's first player collider to
                    // the trigger, or the receiver's position if it has none.
                    playFxData.data[0] = damageReceiver.playerCollision != null ? damageReceiver.playerCollision.Colliders[0].ClosestPoint(damageTrigger.transform.position) : damageReceiver.transform.position;

                    if (!_owner.player.character.RoomPlayer.IsBot())
                    {
                        playFxData.dmgData = new GameFxManager.DamageFxData()
                        {
                            dmgType = (int)damageTrigger.damageType,
                            damage = (int)damageDealt
                        };
                    }

                    int k;
                    // The fx is played for everyone, and k receives an output from Fx.Play that
                    // this code does not read.
                    GameManagers.Fx.Play(FxTarget.Everyone,
                        hitFx,
                        playFxData,
                        out k);
                }
                return false;
            };
        }

    }

}
