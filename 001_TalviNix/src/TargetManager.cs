/*
 * Keeps the registry of attack targets for GameManagers.Targeting. It holds a set of all targets
 * and a map from entity id to target for valid non-zero ids, and it raises events on register and
 * unregister. GetTargetCollection builds one collection per affiliation value from the current set
 * and caches it. Each collection subscribes to those events, so later registrations and removals
 * keep it up to date without a rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class TargetManager : MonoBehaviour
    {
        private HashSet<AttackTarget> _attackTargetsAll;
        /// <summary>
        /// Keyed by the exact affiliation value requested, although membership is decided by a
        /// bitwise overlap test.
        /// </summary>
        private Dictionary<TargetAffiliation, AttackTargetsCollection> _collectionPool;

        private Dictionary<EntityId, AttackTarget> _attkTargetsMap;

        public event Action<AttackTarget> OnTargetRegistered;

        public event Action<AttackTarget> OnTargetUnregistered;

        private void Awake()
        {
            GameManagers.Targeting = this;

            _attackTargetsAll = new HashSet<AttackTarget>();
            _collectionPool = new Dictionary<TargetAffiliation, AttackTargetsCollection>();

            _attkTargetsMap = new Dictionary<EntityId, AttackTarget>();
        }

        void OnDestroy()
        {
            GameManagers.Targeting = null;
        }


        /// <summary>
        /// Registers the target - adds it in managers collection.
        /// </summary>
        /// <returns><c>true</c>, if target was registered, <c>false</c> otherwise.</returns>
        /// <param name="attackTarget">Attack target.</param>
        public bool RegisterTarget(AttackTarget attackTarget)
        {
            // A duplicate registration returns false before the id map or the event are touched,
            // so collections never receive the same target twice through this path.
            if (!_attackTargetsAll.Contains(attackTarget))
            {
                _attackTargetsAll.Add(attackTarget);
            }
            else
            {
                return false;
            }

            EntityId targetId = attackTarget.GetEntityId();
            // Invalid and zero ids are never mapped, so GetAttackTargetById returns null for them.
            // For a valid id that is already mapped, the new target replaces the old one.
            if (targetId != EntityId.Invalid && targetId != EntityId.Zero)
            {
                if (_attkTargetsMap.ContainsKey(targetId))
                {
                    _attkTargetsMap[targetId] = attackTarget;
                }
                else
                {
                    _attkTargetsMap.Add(targetId, attackTarget);
                }
            }

            if (OnTargetRegistered != null)
            {
                OnTargetRegistered(attackTarget);
            }

            return true;
        }

        /// <summary>
        /// Unregisters the target - removes target from managers collection.
        /// </summary>
        /// <returns><c>true</c>, if target was unregistered, <c>false</c> otherwise.</returns>
        /// <param name="attackTarget">Attack target.</param>
        public bool UnregisterTarget(AttackTarget attackTarget)
        {

            if (_attackTargetsAll.Contains(attackTarget))
            {
                _attackTargetsAll.Remove(attackTarget);

            }
            else
            {
                return false;
            }

            EntityId targetId = attackTarget.GetEntityId();

            // Removes the id's entry, whichever target it currently points to.
            if (_attkTargetsMap.ContainsKey(targetId))
            {
                _attkTargetsMap.Remove(targetId);
            }

            if (OnTargetUnregistered != null)
            {
                OnTargetUnregistered(attackTarget);
            }

            return true;
        }

        public AttackTarget GetAttackTargetById(EntityId id)
        {
            AttackTarget foundTarget = null;
            // TryGetValue leaves foundTarget null when the id is unknown.
            _attkTargetsMap.TryGetValue(id, out foundTarget);

            return foundTarget;
        }

        public AttackTargetsCollection GetTargetCollection(TargetAffiliation targetAffiliation)
        {
            // A cached collection is returned as is; it stays current through the register and
            // unregister events rather than by rescanning.
            if (_collectionPool.TryGetValue(targetAffiliation, out AttackTargetsCollection targetCollection))
            {
                return targetCollection;
            }

            var targetsList = new List<AttackTarget>();

            foreach (var tgt in _attackTargetsAll)
            {
                if (CheckAffliationMatch(tgt.GetTargetAffiliation(), targetAffiliation))
                {
                    targetsList.Add(tgt);
                }
            }

            targetCollection = new AttackTargetsCollection(targetAffiliation, targetsList, this);

            _collectionPool.Add(targetAffiliation, targetCollection);


            return targetCollection;
        }

        public void DisposeTargetCollection(AttackTargetsCollection targetsCollection)
        {

        }


        public static bool CheckAffliationMatch(TargetAffiliation a, TargetAffiliation b)
        {
            // Affiliations are bit flags; two values match when they share any bit. Example: 0b01
            // and 0b11 share bit 0, so they match, while 0b01 and 0b10 do not.
            return (a & b) != 0;
        }

        /// <summary>
        /// A list of targets for one affiliation with a cached count. The count is refreshed after
        /// every add and remove and bounds the indexer and GetRandom.
        /// </summary>
        public class AttackTargetsCollection
        {
            private TargetAffiliation _targetAffiliation;
            private int _targetsCount;
            private List<AttackTarget> _attackTargets;
            private System.Random _random;

            public AttackTargetsCollection(TargetAffiliation targetAffiliation, List<AttackTarget> attackTargets = null, TargetManager targetManager = null)
            {
                _random = new System.Random();

                this._targetAffiliation = targetAffiliation;

                if (attackTargets == null)
                {
                    this._attackTargets = new List<AttackTarget>();
                }
                else
                {
                    // The passed list is used directly, not copied, so later changes made through
                    // this collection modify that same list object.
                    this._attackTargets = attackTargets;
                }

                _targetsCount = _attackTargets.Count;

                // With no manager given, the collection is not subscribed and changes only through
                // AddTarget and RemoveTarget.
                if (targetManager)
                {
                    targetManager.OnTargetRegistered += TargetManager_OnTargetRegistered;
                    targetManager.OnTargetUnregistered += TargetManager_OnTargetUnregistered;
                }
            }

            private void TargetManager_OnTargetUnregistered(AttackTarget obj)
            {
                RemoveTarget(obj);
            }

            private void TargetManager_OnTargetRegistered(AttackTarget obj)
            {
                AddTarget(obj);
            }

            public bool AddTarget(AttackTarget obj)
            {
                // Targets whose affiliation shares no bit with this collection's affiliation are
                // ignored and return false.
                if (TargetManager.CheckAffliationMatch(obj.GetTargetAffiliation(), _targetAffiliation))
                {
                    _attackTargets.Add(obj);
                    _targetsCount = _attackTargets.Count;
                    return true;
                }
                return false;
            }

            public bool RemoveTarget(AttackTarget obj)
            {
                if (!_attackTargets.Contains(obj))
                {
                    return false;
                }

                // Removal moves the last element into the found slot and drops the tail, which
                // changes element order instead of shifting the list.
                var foundIndex = _attackTargets.FindIndex(at => at == obj);
                if (foundIndex != -1)
                {
                    _attackTargets[foundIndex] = _attackTargets[_attackTargets.Count - 1];
                    _attackTargets.RemoveAt(_attackTargets.Count - 1);
                }

                _attackTargets.Remove(obj);

                _targetsCount = _attackTargets.Count;

                return true;
            }

            public AttackTarget this[int index]
            {
                get
                {
                    // Out-of-range indexes return null instead of throwing.
                    if (index < 0 || index >= _targetsCount)
                    {
                        return null;
                    }

                    return _attackTargets[index];
                }
            }

            public int Count
            {
                get { return _targetsCount; }
            }

            public AttackTarget GetRandom()
            {
                // On an empty collection, Next(0) returns 0 and the indexer returns null for index
                // 0, so the result is null rather than an exception.
                return this[_random.Next(Count)];
            }

            public void ToEachTarget(Action<AttackTarget> action)
            {
                if (action == null)
                {
                    return;
                }

                // Iterating from the end means that if the action removes the current target once,
                // the element swapped into its slot has already been visited, so no unvisited
                // target is skipped.
                for (var i = _attackTargets.Count - 1; i >= 0; i--)
                {
                    var tgt = _attackTargets[i];

                    action(tgt);
                }
            }

            public AttackTarget FindTarget(Predicate<AttackTarget> predicate)
            {
                if (predicate == null)
                {
                    return null;
                }

                // The search runs from the end, so among several matches it returns the one with
                // the highest index.
                for (var i = _attackTargets.Count - 1; i >= 0; i--)
                {
                    var tgt = _attackTargets[i];

                    if (predicate(tgt))
                    {
                        return tgt;
                    }
                }

                return null;
            }
        }
    }
}
