/*
 * Hosts a game object's modifiers and their effects and keeps the two in step through a relay
 * channel. AddModifier, RemoveModifier, RefreshModifier and ModifierEffectCommand change the logic
 * side and send operation events tagged with ModifierOperationsCommandId. _OnModifierOperation
 * receives those events and creates, refreshes or ends effects, or forwards data to them. A
 * removal that arrives before its add is held until LateUpdate, so an add later in the same frame
 * is undone at once. On the master, a resync request makes the stack resend an add for each live
 * effect after a short random delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public abstract class ModifierStack : MonoBehaviour
    {
        /// <summary>
        /// Payload for every operation: OpCommand holds one of e_addModifier to e_modifierCommand,
        /// and ModifierId holds the parameters id narrowed to ushort.
        /// </summary>
        public class OperationEventData : IEventData
        {
            public ushort OpCommand { get; set; }
            public ushort ModifierId { get; set; }
        }

        /// <summary>
        /// Keys for GetResource and AddResource.
        /// </summary>
        public enum ModifiableParameters
        {
            HitPoints,
            Rage,
            Cooldown,
            MaxHitpoints,
            MaxHitpointsMultiplier,
            RageGainMultiplier,
            DamageMultiplier,
            AbilityDamageMultiplier,
            MovementSpeedMultiplier,
            AttackSpeedMultiplier,
            MovementRoots,
            ActionRoots,
            RotationRoots,
            EvadeRoots,
            EvadeSpeed,
            EvadeTime
        }

        public const ushort e_addModifier = 0;
        public const ushort e_removeModifier = 1;
        public const ushort e_refreshModifier = 2;
        public const ushort e_modifierCommand = 3;

        private IEventsRelayChannel _relayChannel;

        /// <summary>
        /// Logic modifiers keyed by parameters id. Effects use the same ids, and removals seen
        /// before their add wait in _modifiersEffectsPendingRemoval.
        /// </summary>
        protected Dictionary<int, Modifier> _modifiers;
        protected Dictionary<int, ModifierEffect> _modifierEffects;
        protected HashSet<int> _modifiersEffectsPendingRemoval;

        private int _effectsPendingRemovalCount = 0;
        private Coroutine _resyncRoutine;

        /// <summary>
        /// OnValidateModifier receives the issuer and the parameters id and can veto AddModifier.
        /// </summary>
        public event System.Func<EntityId, int, bool> OnValidateModifier;
        public event System.Action<bool, int> OnAddModifierResult;
        public event System.Action<int> OnAddModifierEffect;
        public event System.Action<int> OnRemoveModifierEffect;

        public abstract float GetResource(ModifiableParameters modifiableParameters);
        public abstract float AddResource(ModifiableParameters modifiableParameters, float value);
        public abstract bool Incapacitate(float time, Vector3 direction, List<EntityId> issuingIds = null);
        public abstract float ReceiveDamage(EntityId attacker, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None);

        /// <summary>
        /// Must be assigned before any add, remove, refresh or command call, because those trigger
        /// events on the channel; each assignment also subscribes _OnModifierOperation.
        /// </summary>
        public IEventsRelayChannel ModifiersRelayChannel
        {
            get { return _relayChannel; }
            set
            {
                _relayChannel = value;
                _relayChannel.AddListener(_OnModifierOperation);
            }
        }

        /// <summary>
        /// Reports 0 before Awake creates the dictionary.
        /// </summary>
        public int ModifiersCount => _modifiers?.Count ?? 0;

        public int ModifierOperationsCommandId { get; set; }
        public virtual Entity OwnerEntity { get; set; }
        /// <summary>
        /// Returns EntityId.Invalid while no owner is set.
        /// </summary>
        public EntityId Id => OwnerEntity != null ? OwnerEntity.Id : EntityId.Invalid;

        private void Awake()
        {
            _modifiers = new Dictionary<int, Modifier>();
            _modifierEffects = new Dictionary<int, ModifierEffect>();
            _modifiersEffectsPendingRemoval = new HashSet<int>();

            // Only the master answers resync requests.
            if (GameManagers.Match.IsMaster())
            {
                GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
            }
        }

        /// <summary>
        /// Pending removals last one frame: any removal whose add arrived this frame has already
        /// been applied, and the rest are dropped here. The counter skips the Clear on frames with
        /// nothing pending.
        /// </summary>
        private void LateUpdate()
        {
            if (_effectsPendingRemovalCount > 0)
            {
                _modifiersEffectsPendingRemoval.Clear();
                _effectsPendingRemovalCount = 0;
            }
        }

        private void OnDestroy()
        {            
            if (GameManagers.Events)
            {
                GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
            }
        }

        private IEnumerator _ResyncRoutine()
        {
            // A random wait of up to one real second, so stacks answering the same request resend
            // at different moments.
            yield return new WaitForSecondsRealtime(Random.value);
            yield return null;

            foreach (KeyValuePair<int, ModifierEffect> effect in _modifierEffects)
            {
                // Effects marked for removal are not announced again.
                if (!_modifiersEffectsPendingRemoval.Contains(effect.Key))
                {
                    OperationEventData eventData = new OperationEventData()
                    {
                        OpCommand = e_addModifier,
                        ModifierId = (ushort)effect.Key
                    };

                    ModifiersRelayChannel.TriggerEvent(ModifierOperationsCommandId, eventData);
                }
            }
        }

        /// <summary>
        /// Resolves the key to an id and returns false when the key is unknown.
        /// </summary>
        public virtual bool AddModifier(string modifierParamsKey, EntityId issuingId)
        {
            if (MatchMode.Parameters.GetModifier(modifierParamsKey, out int id))
            {
                return AddModifier(id, issuingId);
            }

            return false;
        }

        /// <summary>
        /// A vetoed add reports false. An existing modifier is refreshed only if it accepts the
        /// issuer; otherwise false is returned with no result event. A new modifier is spawned from
        /// the library prefab named by the parameters, parented here at local zero, set up, stored
        /// and announced with e_addModifier.
        /// </summary>
        public virtual bool AddModifier(int modifierParamsId, EntityId issuingId)
        {
            if (!_IsExternallyValidated(modifierParamsId, issuingId))
            {
                OnAddModifierResult?.Invoke(false, modifierParamsId);
                return false;
            }

            ModifierParameters parameters = MatchMode.Parameters.modifiers[modifierParamsId];

            if (parameters)
            {
                Modifier modifier = null;

                if (_modifiers.TryGetValue(modifierParamsId, out modifier))
                {
                    if (!modifier.ValidateIssuingId(issuingId))
                    {
                        return false;
                    }

                    // Refreshing here does not send e_refreshModifier; RefreshModifier does that.
                    modifier.Refresh();
                    OnAddModifierResult?.Invoke(true, modifierParamsId);
                    return true;
                }

                GameObject obj = GameObjectsLibrary.GetObject(parameters.modifier.name);

                if (obj)
                {
                    GameObject objInstance = Instantiate(obj, transform);
                    objInstance.transform.localPosition = Vector3.zero;
                    modifier = objInstance.GetComponent<Modifier>();

                    if (modifier)
                    {
                        modifier.ValidateIssuingId(issuingId);
                        // Setup runs before the modifier is stored, so GetModifierById does not
                        // find it yet during Setup.
                        modifier.Setup(modifierParamsId, this);
                        _modifiers.Add(modifierParamsId, modifier);

                        OperationEventData eventData = new OperationEventData()
                        {
                            OpCommand = e_addModifier,
                            ModifierId = (ushort)modifierParamsId
                        };

                        ModifiersRelayChannel.TriggerEvent(ModifierOperationsCommandId, eventData);
                    }
                }

            }

            OnAddModifierResult?.Invoke(true, modifierParamsId);
            return true;
        }

        public void RemoveModifier(int activeModifierId)
        {
            if (_modifiers != null && _modifiers.ContainsKey(activeModifierId))
            {
                // The object is destroyed before its entry is removed, and then the removal is
                // announced so the effect side ends its effect.
                Destroy(_modifiers[activeModifierId].gameObject);
                _modifiers.Remove(activeModifierId);

                OperationEventData eventData = new OperationEventData()
                {
                    OpCommand = e_removeModifier,
                    ModifierId = (ushort)activeModifierId
                };

                ModifiersRelayChannel.TriggerEvent(ModifierOperationsCommandId, eventData);
            }
        }

        /// <summary>
        /// Only announces the refresh, and only for an existing modifier. Effects refresh through
        /// _RefreshModifierEffect; the modifier itself is not refreshed here.
        /// </summary>
        public void RefreshModifier(int id)
        {
            if (_modifiers.ContainsKey(id))
            {
                OperationEventData eventData = new OperationEventData()
                {
                    OpCommand = e_refreshModifier,
                    ModifierId = (ushort)id
                };

                ModifiersRelayChannel.TriggerEvent(ModifierOperationsCommandId, eventData);
            }

        }

        public Modifier GetModifierById(int modifierId)
        {
            Modifier modifier = null;
            _modifiers.TryGetValue(modifierId, out modifier);
            return modifier;
        }

        /// <summary>
        /// Stamps the id and e_modifierCommand onto the caller's data; the receiving side hands
        /// that data to the effect's OnDataReceived.
        /// </summary>
        public void ModifierEffectCommand(int id, Modifier.CommandEventData data)
        {
            data.ModifierId = (ushort)id;
            data.OpCommand = e_modifierCommand;
            ModifiersRelayChannel.TriggerEvent(ModifierOperationsCommandId, data);
        }

        public void RemoveAllModifiers()
        {
            if (_modifiers.Count == 0) return;

            foreach (var modifier in _modifiers)
            {
                Destroy(modifier.Value.gameObject);

                OperationEventData eventData = new OperationEventData()
                {
                    OpCommand = e_removeModifier,
                    ModifierId = (ushort)modifier.Key
                };

                ModifiersRelayChannel.TriggerEvent(ModifierOperationsCommandId, eventData);
            }

            // Cleared after the loop because a Dictionary cannot be changed while it is being
            // enumerated.
            _modifiers.Clear();
        }

        /// <summary>
        /// Ignores events with other command ids and payloads that are not OperationEventData;
        /// unknown opcodes fall through the switch.
        /// </summary>
        private void _OnModifierOperation(int eventId, IEventData data)
        {
            if (eventId != ModifierOperationsCommandId) return;

            OperationEventData eventData = data as OperationEventData;

            if (eventData == null) return;

            switch (eventData.OpCommand)
            {
                case e_addModifier:
                {
                    _OnAddModifierEffect(eventData.ModifierId);
                    break;
                }

                case e_refreshModifier:
                {
                    _RefreshModifierEffect(eventData.ModifierId);
                    break;
                }
                case e_removeModifier:
                {
                    _RemoveModifierEffect(eventData.ModifierId);
                    break;
                }
                case e_modifierCommand:
                {
                    _ModifierEffectCommand(eventData as Modifier.CommandEventData);
                    break;
                }
            }
        }

        /// <summary>
        /// Skips unknown parameters and ids that already have an effect, so a repeated add, such as
        /// one from a resync, creates nothing.
        /// </summary>
        private void _OnAddModifierEffect(int id)
        {
            ModifierParameters parameters = MatchMode.Parameters.modifiers[id];

            if (parameters == null)
                return;

            if (_modifierEffects.ContainsKey(id))
                return;

            GameObject obj = GameObjectsLibrary.GetObject(parameters.effect.name);

            if (obj)
            {
                GameObject objInstance = Instantiate(obj, transform);
                objInstance.transform.localPosition = Vector3.zero;
                ModifierEffect effect = objInstance.GetComponent<ModifierEffect>();

                if (effect)
                {
                    effect.Setup(this, parameters);
                    _modifierEffects.Add(id, effect);
                    OnAddModifierEffect?.Invoke(id);
                }
            }

            // A removal that arrived earlier this frame ends the effect straight away.
            if (_modifiersEffectsPendingRemoval.Contains(id))
            {
                _RemoveModifierEffect(id);
                _modifiersEffectsPendingRemoval.Remove(id);
                _effectsPendingRemovalCount--;
            }
        }

        /// <summary>
        /// Ends and drops a live effect. Otherwise it marks the id once, keeping the counter equal
        /// to the set size, in case the add still arrives this frame.
        /// </summary>
        private void _RemoveModifierEffect(int id)
        {
            ModifierEffect effect = null;

            if (_modifierEffects.TryGetValue(id, out effect))
            {
                _modifierEffects[id].End();
                _modifierEffects.Remove(id);
                OnRemoveModifierEffect?.Invoke(id);
            }
            else
            {
                if (!_modifiersEffectsPendingRemoval.Contains(id))
                {
                    _modifiersEffectsPendingRemoval.Add(id);
                    _effectsPendingRemovalCount++;
                }
            }
        }

        private void _RefreshModifierEffect(int id)
        {
            if (_modifierEffects != null)
            {
                ModifierEffect effect = null;

                if (_modifierEffects.TryGetValue(id, out effect))
                {
                    effect.Refresh();
                }
            }
        }

        /// <summary>
        /// Commands for ids with no effect are dropped, not held the way removals are.
        /// </summary>
        private void _ModifierEffectCommand(Modifier.CommandEventData data)
        {
            if (_modifierEffects.ContainsKey(data.ModifierId))
            {
                _modifierEffects[data.ModifierId].OnDataReceived(data);
            }
        }

        /// <summary>
        /// No subscribers means the add is allowed. With several subscribers only the last one's
        /// return value counts, as with any multicast delegate.
        /// </summary>
        private bool _IsExternallyValidated(int modififerId, EntityId id)
        {
            if (OnValidateModifier == null)
                return true;

            return OnValidateModifier(id, modififerId);
        }

        /// <summary>
        /// A new request restarts the routine, so a burst of requests leads to one resend after the
        /// latest delay.
        /// </summary>
        protected virtual void _OnResyncReq(IEventData obj)
        {
            if (_resyncRoutine != null)
            {
                StopCoroutine(_resyncRoutine);
            }
            _resyncRoutine = StartCoroutine(_ResyncRoutine());
        }
    }
}
