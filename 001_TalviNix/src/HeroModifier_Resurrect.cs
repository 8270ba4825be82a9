/*
 * Turns its holder into a moving healing zone that can also revive dead allied heroes, drawing
 * both from one heal pool. Setup sizes the pool and the radius and starts a coroutine that checks
 * one same-team target per frame. Targets inside the radius get the shared heal modifier with this
 * instance registered as a healer, targets outside lose it, and dead heroes are revived. Delivered
 * heals shrink the pool and the radius, and an empty pool removes the modifier. A static set of
 * all instances lets each one leave the heal modifier in place while another still covers the
 * target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class HeroModifier_Resurrect : Modifier
    {
        /// <summary>
        /// These command ids go in modifierCommandId to the paired effect: 1 carries the current
        /// radius scale and 2 a revive burst.
        /// </summary>
        public const ushort c_ressFxScale = 1;
        public const ushort c_ressFxPlayExtra = 2;

        [Header("Parameters")]
        [Utils.EnumFlags]
        public TargetAffiliation healableAffiliation = TargetAffiliation.HeroArmy | TargetAffiliation.HeroPlayer;

        public TargetAffiliation resurrectableAffliation = TargetAffiliation.HeroPlayer;

        private HeroModifierParams_Resurrect _config;
        private int _modifierId;
        private Vector3[] _ressFxPosVectors = new Vector3[1];
        private Events.HeroRageEventData _rageEventData;
        private bool _isSuccess;
        private bool _isTeamwork;
        private AvatarStateModifierStack _stateStack;
        private GameFxManager.PlayFxData _fxData;

        /// <summary>
        /// Shared by all instances; NotWithinDistance checks it so the heal modifier stays on a
        /// target while another resurrecter still covers it.
        /// </summary>
        private static HashSet<HeroModifier_Resurrect> _resurrecters;
        private static int _idx;
        private static int _ressCount;

        private Coroutine _distCheck;
        /// <summary>
        /// Stacks that this instance has given the heal modifier to and registered itself on as a
        /// healer.
        /// </summary>
        private HashSet<ModifierStack> _healedStacks;
        private float _maxHealPool;
        private float _remainingHealPool;
        private int _teamId;
        private float _squaredRange;
        private float _range;
        private float _hpRangeRatio;

        /// <summary>
        /// Reused for every send: the scale message gets its command id once in Setup, and the
        /// revive message gets its id each time it is sent.
        /// </summary>
        private Modifier.DamageModifierCommandData _percentageEventData = new Modifier.DamageModifierCommandData();
        private Modifier.DamageModifierCommandData _percentageRessEventData = new Modifier.DamageModifierCommandData();

        private TargetManager.AttackTargetsCollection _resurrectionCollection;
        private TargetManager.AttackTargetsCollection _healCollection;

        public override void Setup(int id, ModifierStack modifierStack)
        {
            if (_resurrecters == null)
            {
                _resurrecters = new HashSet<HeroModifier_Resurrect>();
            }

            _resurrecters.Add(this);
            _ressCount++;
            // Candidate targets for both healing and reviving; the coroutine and OnDestroy both
            // walk this collection.
            _healCollection = GameManagers.Targeting.GetTargetCollection(healableAffiliation);

            base.Setup(id, modifierStack);
            _config = (HeroModifierParams_Resurrect)_parameters;
            _healedStacks = new HashSet<ModifierStack>();
            // Resolves the heal modifier's id so its instance can later be found on targets and
            // removed from them.
            MatchMode.Parameters.GetModifier(_config.damageModifier.name, out _modifierId);

            _stateStack = _modifierStack as AvatarStateModifierStack;

            if (_stateStack)
            {
                _rageEventData = new Events.HeroRageEventData()
                    { player = _stateStack.GetAvatarState().player.character.RoomPlayer, level = HeroRageLevel.Level3 };
                // OnDestroy undoes this bonus with the same amount.
                _stateStack.GetHeroWeaponEffect().RageGainMultiplier += _config.selfRageMultiplierAdditive;
            }

            AttackTarget owner = GameManagers.Targeting.GetAttackTargetById(_modifierStack.Id);

            if (owner != null)
            {
                _teamId = owner.GetTeamId();
            }

            // The pool is capped at maxIdealHpPool. For example, 800 max HP with a 1000 cap gives
            // an 800 pool and a _hpRangeRatio of 0.8, which shrinks the radius for weaker holders.
            _maxHealPool = Mathf.Min(_modifierStack.GetResource(ModifierStack.ModifiableParameters.MaxHitpoints),
                _config.maxIdealHpPool);
            _remainingHealPool = _maxHealPool;
            _percentageEventData.modifierCommandId = c_ressFxScale;
            _hpRangeRatio = _maxHealPool / _config.maxIdealHpPool;

            _RefreshRanges();

            // The handle is kept so OnDestroy can stop the coroutine.
            _distCheck = StartCoroutine(DistanceCheckRoutine());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Reverses the rage bonus and announces the end of the ability, then releases every
            // target in the heal collection so this instance's healer registrations end.
            if (_stateStack)
            {
                _stateStack.GetHeroWeaponEffect().RageGainMultiplier -= _config.selfRageMultiplierAdditive;
                _rageEventData.level = HeroRageLevel.Level3;

                if (GameManagers.Events)
                {
                    GameManagers.Events.Trigger("RageAbilityEnd", _rageEventData);
                }
            }

            if (_distCheck != null)
            {
                StopCoroutine(_distCheck);
            }

            RemoveThisFromAllStacks();
        }

        /// <summary>
        /// Called with each heal amount, and non-positive amounts are ignored. The pool is clamped
        /// to [0, max] and the radius is recomputed. If the pool is then empty the modifier removes
        /// itself; otherwise the effect receives the new radius as a share of the config radius in
        /// thousandths, so 8.6 of 10 sends 860.
        /// </summary>
        public void OnHealDelivered(float heal)
        {
            if (heal <= 0f) return;
            _remainingHealPool = Mathf.Clamp(_remainingHealPool - heal, 0f, _maxHealPool);

            _RefreshRanges();

            if (_remainingHealPool <= 0f)
            {
                _modifierStack.RemoveModifier(_id);
            }
            else
            {
                _percentageEventData.damage = (ushort)((_range / _config.radius) * 1000f);
                SendToEffect(_percentageEventData);
            }

            if (_stateStack)
            {
                GameManagers.Events.Trigger("HealDelivered",
                    Events.HealEventData.Create(_stateStack.GetAvatarState().player.character.RoomPlayer, heal));
            }
        }

        private bool _HealedByThis(ModifierStack otherStack)
        {
            return _healedStacks.Contains(otherStack);
        }

        private void RemoveThisFromAllStacks()
        {
            for (int i = 0; i < _healCollection.Count; i++)
            {
                NotWithinDistance(_healCollection[i].GetModifierStack());
            }
        }

        private void WithinDistance(ModifierStack modifierStack, AttackTarget attackTarget)
        {
            if (modifierStack)
            {
                if (modifierStack.GetResource(ModifierStack.ModifiableParameters.HitPoints) > 0)
                {
                    if (!_healedStacks.Contains(modifierStack) &&
                        modifierStack.AddModifier(_config.damageModifier.name, modifierStack.Id))
                    {
                        // Fires once per instance, for the first target that is not the holder.
                        if (_stateStack && !_isSuccess && modifierStack.Id != _stateStack.Id)
                        {
                            GameManagers.Events.Trigger("RageAbilitySuccess", _rageEventData);
                            _isSuccess = true;
                        }

                        // The heal modifier on the target; this instance registers as one of its
                        // healers.
                        var healer = modifierStack.GetModifierById(_modifierId) as Modifier_Heal;

                        if (healer != null)
                        {
                            healer.AddHealer(this, _stateStack);
                        }

                        _healedStacks.Add(modifierStack);
                    }
                }
                else
                {
                    // Targets with no hit points are revive candidates when their affiliation
                    // matches, and they are cast to HeroModifierStack.
                    if (TargetManager.CheckAffliationMatch(attackTarget.GetTargetAffiliation(), resurrectableAffliation))
                    {
                        _RessPlayer(((HeroModifierStack)modifierStack).GetAvatarState());
                    }
                }
            }
        }

        /// <summary>
        /// Revives only dead heroes other than the holder, and only while the pool holds more than
        /// resurrectHpAmmount, so the deduction at the end always leaves the pool above zero.
        /// Respawn gets the revive amount as a share of max hit points, so 200 of 800 gives 0.25.
        /// </summary>
        private void _RessPlayer(HeroAvatarState hero)
        {
            if (hero == _stateStack.GetAvatarState())
            {
                return;
            }

            if (hero.CurrentState == AvatarState.State.Dead && _remainingHealPool > _config.resurrectHpAmmount)
            {
                hero.HitPoints = hero.Params.hitPoints;
                _ressFxPosVectors[0] = hero.transform.position + (Vector3.up * 2f);
                GameManagers.Fx.Play(FxTarget.Everyone, _config.ress,
                    new GameFxManager.PlayFxData(hero.Id, _ressFxPosVectors), out _);

                GameManagers.Match.Mode.Respawn(hero, true,
                    Mathf.InverseLerp(0, hero.MaxHitPoints, _config.resurrectHpAmmount));

                _percentageRessEventData.modifierCommandId = c_ressFxPlayExtra;
                // Uses the pool before the deduction and without _hpRangeRatio: 600 of 800 with a
                // minRangeRatio of 0.3 gives (0.3 + 0.75 × 0.7) × 1000 = 825.
                _percentageRessEventData.damage =
                    (ushort)((_config.minRangeRatio + (_remainingHealPool / _maxHealPool) * (1f - _config.minRangeRatio)) * 1000f);
                SendToEffect(_percentageRessEventData);

                OnHealDelivered(_config.resurrectHpAmmount);

                // The teamwork event fires at most once per instance.
                if (!_isTeamwork)
                {
                    GameManagers.Events.Trigger("TeamworkSuccess",
                        Events.ComboSuccessData.Create(hero.player.character.RoomPlayer, "Heal"));

                    _isTeamwork = true;
                }

            }
        }

        protected override void OnUpdate()
        {
            // On every frame, resets the inherited _startTime to this frame's time before the base
            // update runs.
            _startTime = Time.time;
            base.OnUpdate();
        }

        /// <summary>
        /// Checks one target per frame in round robin, so each of N targets is revisited every N
        /// frames. The index advances before it is used: with 3 targets the order is 1, 2, 0, 1 and
        /// so on, and if the collection shrinks below the index, the index wraps to 0. Targets on
        /// other teams are skipped without a distance check.
        /// </summary>
        private IEnumerator DistanceCheckRoutine()
        {
            yield return null;
            int index = 0;

            while (true)
            {
                yield return null;

                if (_healCollection.Count == 0)
                {
                    index = 0;
                    continue;
                }

                if (index < _healCollection.Count - 1)
                {
                    ++index;
                }
                else
                {
                    index = 0;
                }

                if (_healCollection[index].GetTeamId() != _teamId)
                    continue;

                // The strict comparison against the cached squared radius avoids taking a square
                // root.
                if (VectorMath.V3DeltaSqrMagnitude(transform.position, _healCollection[index].transform.position) <
                    _squaredRange)
                {
                    WithinDistance(_healCollection[index].GetModifierStack(), _healCollection[index]);
                }
                else
                {
                    NotWithinDistance(_healCollection[index].GetModifierStack());
                }
            }
        }

        /// <summary>
        /// Acts only on stacks this instance healed: it forgets the stack, unregisters from the
        /// stack's heal modifier, and removes that modifier unless another resurrecter still lists
        /// the stack.
        /// </summary>
        private void NotWithinDistance(ModifierStack modifierStack)
        {
            if (modifierStack && _healedStacks.Contains(modifierStack))
            {
                _healedStacks.Remove(modifierStack);
                var healer = modifierStack.GetModifierById(_modifierId) as Modifier_Heal;

                if (healer != null)
                {
                    healer.RemoveHealer(this, _stateStack);
                }

                foreach (HeroModifier_Resurrect mod in _resurrecters)
                {
                    if (mod != this && mod._HealedByThis(modifierStack))
                        return;
                }

                modifierStack.RemoveModifier(_modifierId);
            }
        }

        /// <summary>
        /// Editor gizmo that shows the current, shrinking radius.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, GetRange());
        }

        /// <summary>
        /// The radius is radius × (minRangeRatio + _hpRangeRatio × remaining/max × (1 −
        /// minRangeRatio)). For example, a radius of 10, a minimum ratio of 0.3 and an HP ratio of
        /// 0.8 give 8.6 with a full pool and 3 with an empty one.
        /// </summary>
        private void _RefreshRanges()
        {
            _range = _config.radius * (_config.minRangeRatio +
                                       (_hpRangeRatio * _remainingHealPool / _maxHealPool * (1f - _config.minRangeRatio)));
            _squaredRange = _range * _range;
        }

        /// <summary>
        /// Returns the cached value, which only _RefreshRanges updates.
        /// </summary>
        public float GetRange()
        {
            return _range;
        }

        public float GetRangeSqr()
        {
            return _squaredRange;
        }
    }
}
