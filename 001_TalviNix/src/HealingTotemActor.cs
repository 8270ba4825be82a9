/*
 * Runs a boss-owned totem that heals its boss on a timer and periodically blasts nearby targets.
 * The master scales hit points by the hero count, wires the damage receiver and two damage areas,
 * and runs two loops: one heals the boss with a base amount plus a pool filled by blast damage,
 * and the other cycles warning, blast and pause. Visual effects and hit-point updates reach every
 * copy as control events that _OnControlEvent turns into geometry calls. The e_hitPoints handler
 * shows death at zero hit points, and on the master it stops both loops and destroys the actor.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class HealingTotemActor : TargetableActor
    {
        /// <summary>
        /// Seconds the spawn damage area stays active after the "Splat" animation event.
        /// </summary>
        public float splatDamageTime = .3f;
        /// <summary>
        /// Chance from 0 to 1 that a blast hit sends a drain fx; 0.5 means about half of hits.
        /// </summary>
        public float drainFxSpawnChance = .5f;
        [HeaderAttribute("References")]
        public DamageReceiver damageReceiver;
        public DamageArea spawnDamageArea, blastDamageArea;
        public GameObject blocker, obstacle;
        public GameFxAssetReference heal;

        [HeaderAttribute("Parameters")]
        public float spawnTime;

        private BossGadgetParams_HealTotems _totemParams;
        private BossAvatarState _bAs;
        private HealingTotemGeometry _totemGeometry;
        /// <summary>
        /// Fx containers are built lazily in both start methods and reused for each play.
        /// </summary>
        private GameFxManager.PlayFxData _bulbFxData;
        private GameFxManager.PlayFxData _bulbDrainFxData;
        /// <summary>
        /// Control event ids handled in _OnControlEvent.
        /// </summary>
        public const ushort c_healTick = 4;
        public const ushort c_blastFx = 5;
        public const ushort c_warningSign = 6;
        public const ushort c_drainFx = 7;

        /// <summary>
        /// Blast damage times blastHealRatio accumulates here; the next heal tick adds it and
        /// resets it to 0.
        /// </summary>
        private float _extraHealPool;
        private Coroutine _blastRoutine;
        private Coroutine _baseRoutine;

        public Assets.DataAssetReference parameters;

        /// <summary>
        /// Raised on master start and lowered in every OnDestroy.
        /// </summary>
        public static int HealingTotemCount { get; protected set; }

        public override void OnStartMaster()
        {
            base.OnStartMaster();
            if (_totemParams == null)
            {
                _totemParams = MatchMode.Parameters.GetBossGadget(parameters.name) as BossGadgetParams_HealTotems;
            }
            if (_bulbFxData == null)
            {
                _bulbFxData = new GameFxManager.PlayFxData(
                        ownerId,
                        new Vector3[1],
                        null,
                        new GameFxManager.DamageFxData(),
                        -1
                        );
            }
            if (_bulbDrainFxData == null)
            {
                _bulbDrainFxData = new GameFxManager.PlayFxData(
                        ownerId,
                        new Vector3[1]
                        );
            }
            if (_totemGeometry == null)
            {
                _totemGeometry = Geometry as HealingTotemGeometry;
            }

            _extraHealPool = 0;
            _bAs = PlayerEntity.GetPlayerEntity(ownerId).AvatarState as BossAvatarState;

            // Base hit points are scaled by a curve over the hero count; for example, 500 at a
            // curve value of 1.5 for 3 heroes gives 750.
            _hitPoints = _totemParams.hitPoints * _totemParams.hitPointsScaleCurve.Evaluate(PlayerEntity.allHeroPlayers.Count);
            damageReceiver.OwnerId = Id;
            damageReceiver.TeamId = _actorAttackTarget.GetTeamId();
            // Direct hits and modifier-stack damage both feed OnDamageReceived.
            damageReceiver.OnDamageReceivedCallback += OnDamageReceived;
            damageReceiver.OnModifierAddedCallback += this.ModifierStack.AddModifier;            

            spawnDamageArea.Owner = ownerId;
            spawnDamageArea.OwnerAvatarState = _bAs;
            spawnDamageArea.TeamId = _actorAttackTarget.GetTeamId();
            // Spawn and blast damage are truncated to int.
            spawnDamageArea.damage = (int)_totemParams.spawnDamage;

            // Blast damage is credited to the totem, while spawn damage is credited to the boss
            // owner.
            blastDamageArea.Owner = Id;
            blastDamageArea.TeamId = _actorAttackTarget.GetTeamId();
            blastDamageArea.OwnerAvatarState = _bAs;
            blastDamageArea.damage = (int)_totemParams.blastDamage;
            blastDamageArea.DamageEvent += OnBlastDamageEvent;
            // Continuous rate fires the damage event repeatedly while a target stays inside, so
            // the pool grows over time.
            blastDamageArea.damageRate = DamageRate.Continuous;

            _baseRoutine = StartCoroutine(_BossBaseHealRoutine());
            _blastRoutine = StartCoroutine(_BlastRoutine());

            ((ActorModifierStack) ModifierStack).OnDamageReceivedCallback += OnDamageReceived;

            HealingTotemCount++;
        }
        private bool OnBlastDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
        {
            // For example, 40 damage at a ratio of 0.5 adds 20 to the next heal.
            _extraHealPool += damage * _totemParams.blastHealRatio;
            if (damageReceiver != null && damageReceiver.OwnerId != EntityId.Invalid && drainFxSpawnChance > Random.value)
            {
                // Sends the hit receiver's owner id so every copy can draw the drain fx from that
                // target.
                _controlEventsChannel.TriggerEvent(c_drainFx, new IntEventData((int)damageReceiver.OwnerId.Value));
            }
            // Returning false is the handler's reply to the damage area.
            return false;
        }
        public override void OnStartSlave()
        {
            base.OnStartSlave();
            if (_totemParams == null)
            {
                _totemParams = MatchMode.Parameters.GetBossGadget(parameters.name) as BossGadgetParams_HealTotems;
            }
            if (_bulbFxData == null)
            {
                _bulbFxData = new GameFxManager.PlayFxData(
                        ownerId,
                        new Vector3[1],
                        null,
                        new GameFxManager.DamageFxData(),
                        -1
                        );
            }
            if (_bulbDrainFxData == null)
            {
                _bulbDrainFxData = new GameFxManager.PlayFxData(
                        ownerId,
                        new Vector3[1]
                        );
            }
            if (_totemGeometry == null)
            {
                _totemGeometry = Geometry as HealingTotemGeometry;
            }
            // Slave copies only show visuals, so damage areas and the receiver stay off.
            blastDamageArea.gameObject.SetActive(false);
            spawnDamageArea.gameObject.SetActive(false);
            damageReceiver.gameObject.SetActive(false);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            HealingTotemCount--;
        }
        public void OnAnimEvent(string evName)
        {
            if (evName == "Splat")
            {
                // The blocker and obstacle appear on every copy at the splat frame; only the
                // master applies the spawn damage.
                blocker.gameObject.SetActive(true);
                obstacle.gameObject.SetActive(true);
                if (isMaster)
                {
                    StartCoroutine(_SplatDamageRoutine());
                }
            }
        }
        protected float OnDamageReceived(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel)
        {
            // Hit points are not clamped; the zero check happens in the e_hitPoints event.
            HitPoints -= damage;
            GeometryDamageReceived(attackerId);
            return damage;
        }

        #region Control Events        
        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
            switch (eventId)
            {
                case c_healTick:
                    {
                        // The healed amount arrives as an int and plays as a heal number from the
                        // bulb to the owning boss.
                        IntEventData intEventData = data as IntEventData;
                        _bulbFxData.data[0] = _totemGeometry.bulbFxPos.position;
                        _bulbFxData.targetId = (int)ownerId.Value;
                        _bulbFxData.dmgData.dmgType = (int)DamageType.Heal;
                        _bulbFxData.dmgData.damage = intEventData.value;
                        int k;
                        GameManagers.Fx.Play(FxTarget.Local,
                            (int)heal,
                            _bulbFxData,
                            out k);
                        break;
                    }
                case e_hitPoints:
                    {
                        // The lifebar is measured against the highest hit points seen, so with a
                        // peak of 750 and 300 left it shows 0.4.
                        if (_maxDisplayedBreadHp < _hitPoints)
                        {
                            _maxDisplayedBreadHp = _hitPoints;
                        }
                        _totemGeometry.lifebar.UpdateLevel(_hitPoints / _maxDisplayedBreadHp);
                        // Every copy plays death visuals; the master also stops both loops,
                        // disables colliders, and destroys the actor after 0.4 seconds.
                        if (_hitPoints <= 0)
                        {
                            _totemGeometry.PlayWarningSign(false);
                            _totemGeometry.PlayBlastFx(false);
                            _totemGeometry.PlayDeathFx();
                            if (isMaster)
                            {
                                if (_blastRoutine != null)
                                {
                                    StopCoroutine(_blastRoutine);
                                }
                                if (_baseRoutine != null)
                                {
                                    StopCoroutine(_baseRoutine);
                                }
                                damageReceiver.gameObject.SetActive(false);
                                spawnDamageArea.gameObject.SetActive(false);
                                blastDamageArea.gameObject.SetActive(false);
                                DestroyActor(0.4f);
                            }
                        }
                        break;
                    }
                case c_blastFx:
                    {
                        // A blast start or end also clears the warning sign.
                        _totemGeometry.PlayBlastFx(((BoolEventData) data).value);
                        _totemGeometry.PlayWarningSign(false);
                        break;
                    }
                case c_drainFx:
                    {
                        IntEventData intEventData = data as IntEventData;
                        // Resolves the sent owner id and draws heal fx from that target's
                        // ballistic point to this totem. It does nothing if the target is gone.
                        AttackTarget target = GameManagers.Targeting.GetAttackTargetById(new EntityId((uint)intEventData.value));
                        if (target != null)
                        {
                            _bulbDrainFxData.data[0] = target.GetBallisticPoint();
                            _bulbDrainFxData.targetId = (int)Id.Value;
                            int k;
                            GameManagers.Fx.Play(FxTarget.Local,
                                (int)heal,
                                _bulbDrainFxData,
                                out k);
                        }
                        break;
                    }
                case c_warningSign:
                    {
                        _totemGeometry.PlayWarningSign(((BoolEventData)data).value);
                        break;
                    }
            }
        }
        #endregion

        private IEnumerator _BlastRoutine()
        {
            // Hit points are checked only at each cycle start; the e_hitPoints handler stops the
            // routine on death.
            while (_hitPoints > 0)
            {
                yield return new WaitForSeconds(_totemParams.blastDelay);
                // The warning shows for blastWarningExtraTime, then the blast area is active for
                // blastDamageDuration, and it turns off before the next delay.
                _controlEventsChannel.TriggerEvent(c_warningSign, BoolEventData.c_True);
                yield return new WaitForSeconds(_totemParams.blastWarningExtraTime);
                _controlEventsChannel.TriggerEvent(c_blastFx, BoolEventData.c_True);
                blastDamageArea.gameObject.SetActive(true);
                yield return new WaitForSeconds(_totemParams.blastDamageDuration);
                _controlEventsChannel.TriggerEvent(c_blastFx, BoolEventData.c_False);
                blastDamageArea.gameObject.SetActive(false);
            }
        }
        private IEnumerator _SplatDamageRoutine()
        {
            spawnDamageArea.gameObject.SetActive(true);

            yield return new WaitForSeconds(splatDamageTime);

            spawnDamageArea.gameObject.SetActive(false);
        }
        private IEnumerator _BossBaseHealRoutine()
        {
            // The totem cannot be damaged until spawnTime has passed.
            yield return new WaitForSeconds(spawnTime);

            damageReceiver.gameObject.SetActive(true);

            while (_hitPoints > 0)
            {
                yield return new WaitForSeconds(_totemParams.baseHealTickRate);
                // Each tick heals the boss by the base amount plus the accumulated blast pool,
                // then empties the pool. For example, 10 + 20 heals 30.
                float healAmount = _totemParams.baseHealAmmount + _extraHealPool;
                _extraHealPool = 0;
                _bAs.HitPoints += healAmount;
                // The amount is truncated for the event, so fractional heals show rounded down.
                _intData.value = (int)healAmount;
                _controlEventsChannel.TriggerEvent(c_healTick, _intData);
            }
        }
        /// <summary>
        /// Starts at 1 so the first division has a nonzero denominator before any hit points are
        /// seen.
        /// </summary>
        private float _maxDisplayedBreadHp = 1;
        public Vector3 GetBallisticPoint()
        {
            return transform.position;
        }

        #region control event data containers
        /// <summary>
        /// Reused for every heal tick event.
        /// </summary>
        private IntEventData _intData = new IntEventData(0);
        #endregion
    }
}
