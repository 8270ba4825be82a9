/*
 * Owns the level-up conditions and the per-avatar listeners created from them. On the master it
 * handles player entities being created or removed, match state changes and "ResReq" resync
 * requests. Entering PLAY builds listeners for the boss and all heroes, and RESET tears them down.
 * Newly created players get listeners after a delay, and a resync request replays every listener's
 * state after a pause. On other peers it only subscribes to "LvlUp". A condition's index in
 * levelUpConditions is also the id its listeners report, and a console command can feed ticks to
 * dynamic listeners.
 */
using System.Collections;
using System.Collections.Generic;
using TalviNix.DevCon;
using UnityEngine;

namespace TalviNix.LevelUp
{
    public class LevelUpManager : MonoBehaviour, ICharacterNotificationReceiver
    {
        public LevelUpCondition[] levelUpConditions;
        
        private Dictionary<AvatarState, HashSet<LevelUpConditionListener>> _listenerTables;
        private Dictionary<LevelUpCondition, int> _levelUpCondMap;
        private Coroutine _resyncRoutine;

        private void Awake()
        {
            _levelUpCondMap = new Dictionary<LevelUpCondition, int>();
            // Maps each condition asset back to its array index. Add throws if the same asset
            // appears twice in the array.
            for (int i = levelUpConditions.Length - 1; i >= 0; i--)
            {
                _levelUpCondMap.Add(levelUpConditions[i],i);
            }
            
            GameManagers.LevelUp = this;
            DevConsole.Instance.RegisterProvider(this);
        }

        private void Start()
        {
            // The table is created in Start rather than Awake, so listener lookups must not run
            // before Start.
            _listenerTables = new Dictionary<AvatarState, HashSet<LevelUpConditionListener>>();
            
            // Only the master creates listeners, tracks progress and raises level-up events.
            if (GameManagers.Match.IsMaster())
            {
                GameManagers.Characters.RegisterCharacterNotificationReceiver(this);
                GameManagers.Match.OnStateChanged += _OnMatchStateChange;
                GameManagers.Events.RegisterCallback("ResReq", _OnResyncRequest);
            }
            else
            {
                GameManagers.Events.RegisterCallback("LvlUp", _OnLevelUp);
            }
        }

        void OnDestroy()
        {
            if (GameManagers.Match != null)
            {
                if (GameManagers.Match.IsMaster())
                {
                    GameManagers.Characters.UnregisterCharacterNotificationReceiver(this);
                    GameManagers.Match.OnStateChanged -= _OnMatchStateChange;
                    GameManagers.Events.UnregisterCallback("ResReq", _OnResyncRequest);
                }
                else
                {
                    GameManagers.Events.UnregisterCallback("LvlUp", _OnLevelUp);
                }
            }

            GameManagers.LevelUp = null;
            if (DevConsole.Instance)
            {
                DevConsole.Instance.UnregisterProvider(this);
            }
        }
        
        public LevelUpCondition GetLevelUpData(int idx)
        {
            return levelUpConditions[idx];
        }

        /// <summary>
        /// Scans the avatar's listeners linearly for the one whose id matches. Returns null if the
        /// avatar has no table or no matching condition.
        /// </summary>
        public LevelUpConditionListener GetLevelUpListener(AvatarState avatarState, int conditionId)
        {
            LevelUpConditionListener result = null;
            HashSet<LevelUpConditionListener> listeners;
            if (_listenerTables.TryGetValue(avatarState, out listeners))
            {
                foreach (var listener in listeners)
                {
                    if (listener.GetConditionId() == conditionId)
                    {
                        result = listener;
                        break;
                    }
                }
            }

            return result;
        }

        public LevelUpConditionListener GetLevelUpListener(AvatarState avatarState, LevelUpCondition condition)
        {
            // The indexer throws KeyNotFoundException if the condition asset is not in
            // levelUpConditions.
            return GetLevelUpListener(avatarState, _levelUpCondMap[condition]);
        }

        void _OnMatchStateChange(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.PLAY:
                {
                    if (PlayerEntity.bossPlayer)
                    {
                        _AddListeners(PlayerEntity.bossPlayer.AvatarState);
                    }

                    foreach (var hero in PlayerEntity.allHeroPlayers)
                    {
                        _AddListeners(hero.AvatarState);
                    }
                } 
                break;
                
                case MatchManager.State.RESET:
                {
                    if (PlayerEntity.bossPlayer)
                    {
                        _RemoveListeners(PlayerEntity.bossPlayer.AvatarState);
                    }

                    foreach (var hero in PlayerEntity.allHeroPlayers)
                    {
                        _RemoveListeners(hero.AvatarState);
                    }
                    
                    // Also drops tables left for avatars that are no longer in the boss or hero
                    // lists, so the next PLAY rebuilds everything from scratch.
                    _listenerTables.Clear();
                }
                break;
            }
        }

        private void _OnResyncRequest(IEventData data)
        {
            // A new request restarts the routine, so overlapping requests produce a single replay.
            if (_resyncRoutine != null)
            {
                StopCoroutine(_resyncRoutine);
            }

            _resyncRoutine = StartCoroutine(_ResyncRoutine());
        }

        private IEnumerator _ResyncRoutine()
        {
            yield return new WaitForSecondsRealtime(1);
            // Iterates a snapshot because tables can be added or removed during the waits. The
            // ContainsKey check skips avatars removed after the snapshot was taken.
            foreach (var avatarListeners in new List<KeyValuePair<AvatarState, HashSet<LevelUpConditionListener>>>(_listenerTables))
            {
                if (!_listenerTables.ContainsKey(avatarListeners.Key))
                    continue;
                foreach (var listener in avatarListeners.Value)
                {
                    listener.ResyncState();
                    // Spaces resync events 0.05 s apart in scaled time, whereas the initial
                    // one-second wait uses real time.
                    yield return new WaitForSeconds(0.05f);
                }
            }
        }

        private IEnumerator _LateAddListenersRoutine(PlayerEntity playerEntity)
        {
            // Waits until the entity exists and has an avatar state, then two more real-time
            // seconds, and re-checks both because either can be gone by then.
            yield return new WaitUntil(() => playerEntity != null && playerEntity.AvatarState != null);
            yield return new WaitForSecondsRealtime(2);

            if (playerEntity != null && playerEntity.AvatarState != null)
            {
                _AddListeners(playerEntity.AvatarState);
            }
        }

        private void _OnLevelUp(IEventData data)
        {
            
        }
        
        private void _AddListeners(AvatarState avatarState)
        {
            if (avatarState == null)
                return;
            // An avatar that is already tracked keeps its existing listeners, so repeated PLAY
            // transitions or late adds do not duplicate subscriptions.
            if (!_listenerTables.ContainsKey(avatarState))
            {
                var listeners = new HashSet<LevelUpConditionListener>();
                for (int i = 0; i < levelUpConditions.Length; i++)
                {
                    if (levelUpConditions[i].IsValid(avatarState))
                    {
                        // The array index becomes the listener's condition id, which matches the
                        // values in _levelUpCondMap.
                        var listener = levelUpConditions[i].CreateListener(i);
                        listener.RegisterAvatarState(avatarState);
                        listeners.Add(listener);
                    }
                }
                _listenerTables.Add(avatarState, listeners);
            }
        }

        private void _RemoveListeners(AvatarState avatarState)
        {
            if (avatarState == null)
                return;
            HashSet<LevelUpConditionListener> listeners;
            if (_listenerTables.TryGetValue(avatarState, out listeners))
            {
                foreach (var listener in listeners)
                {
                    listener.UnregisterAvatarState(avatarState);
                }

                _listenerTables.Remove(avatarState);
            }
        }

        public void PlayerEntityCreated(PlayerEntity entity)
        {
            if (entity != null)
            {
                StartCoroutine(_LateAddListenersRoutine(entity));
            }
        }

        public void PlayerEntityRemoved(PlayerEntity entity)
        {
            _RemoveListeners(entity.AvatarState);
        }

        /// <summary>
        /// Console command that adds ticks to the condition at levelUpIdx for every hero, skipping
        /// listeners of other types through the cast. Example: AddLevelUpTicks 0 10 gives 10 ticks
        /// to each hero's dynamic listener for condition 0.
        /// </summary>
        [ConsoleCmd]
        public static void AddLevelUpTicks(int levelUpIdx, int tickCount)
        {
            foreach (var hero in PlayerEntity.allHeroPlayers)
            {
                var listener = GameManagers.LevelUp.GetLevelUpListener(hero.AvatarState, levelUpIdx) as LevelUpCondition_Dynamic.DynamicLevelUpListener;
                if (listener != null)
                {
                    listener.AddLevelUpTicks(tickCount);
                }
            }
        }
    }
}
