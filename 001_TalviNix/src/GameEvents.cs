/*
 * Defines the string keys and payload classes for in-process game events, a name-keyed callback
 * registry that dispatches them, and two components that react to those events. EventsManager
 * publishes itself in GameManagers.Events on Awake, and the other components reach it through that
 * static. On the match master, GameEvents follows the match state. On PLAY it resets its counters,
 * starts a low-damage timer and a boss multikill timer, and subscribes to death, rage and damage
 * events; on RESET it stops the timers and unsubscribes. The events it derives (low damage,
 * multikill, rage miss, rage success counter) are partly turned into announcer sounds and kill and
 * level-up feeds by GameEventsAnnouncer. That component sends them over a relay channel, and
 * non-master clients turn the relayed feeds back into local events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviNix;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Holds the event-name keys passed to EventsManager and the payload types that travel with
    /// them. Listeners cast the IEventData they receive to the payload type they expect for that
    /// key.
    /// </summary>
    public class Events
    {
        public const string c_playerDeath = "PlayerDeath";
        public const string c_playerEvade = "PlayerEvade";
        public const string c_playerPerfectEvade = "PlayerPerfectEvade";
        public const string c_playerRageChanged = "RageChanged";
        public const string c_playerHealDelivered = "HealDelivered";
        public const string c_playerHealLost = "HealLost";
        public const string c_playerModifierDispel = "ModifierDispeled";

        public const string c_characterLevelUp = "LvlUp";

        public const string c_attackAttempt = "AttackAttempt";
        public const string c_attackHit = "AttackHit";
        /// <summary>
        /// The dispatcher keys on the string value, not the constant name, so listeners for
        /// c_damageTaken are reached with the key AttackDamage.
        /// </summary>
        public const string c_damageTaken = "AttackDamage";
        public const string c_rageAbilityStart = "RageAbilityStart";
        public const string c_rageAbilityEnd = "RageAbilityEnd";
        public const string c_RageAbilitySuccess = "RageAbilitySuccess";
        public const string c_classAbilityStart = "ClassAbilityStart";
        public const string c_classAbilityEnd = "ClassAbilityEnd";
        public const string c_playerUpgrade = "PlayerUpgrade";

        public const string c_lowDamageThroughput = "LowDamageThroughput";
        public const string c_multiKill = "MultiKill";
        public const string c_multiKillScore = "MultiKillScore";
        public const string c_rageAbilityMiss = "RageAbilityMiss";
        public const string c_timesUp = "TimesUp";
        public const string c_suddenDeath = "SuddenDeath";
        public const string c_announcerEventsLocal = "AnnEvents";
        public const string c_playerComboSuccess = "ComboSuccess";
        public const string c_PlayerComboFail = "ComboFail";
        public const string c_playerTeamwork = "TeamworkSuccess";
        public const string c_rageAbilitySuccessCounter = "RageAbilitySuccessCounter";

        public const string c_itemCurrencyChanged = "CurrencyChanged";
        public const string c_deployableEvent = "DeploEve";
        public const string c_monsterKilled = "MonsterKilled";

        public const string c_globalEncounter = "GEnc";

        public const string c_resyncRequest = "ResReq";
        public const string c_characterProgressionUpdated = "ChrProgUpd";

        /// <summary>
        /// Base payload that names the player the event concerns. Handlers that only need the
        /// player cast to this type, so any derived payload is accepted.
        /// </summary>
        public class EventData : IEventData
        {
            public IGameRoomPlayer player;
        }

        /// <summary>
        /// killer stays null when no killing player is known. The announcer then encodes the death
        /// as three ints instead of five.
        /// </summary>
        public class DeathEventData : EventData
        {
            public IGameRoomPlayer killer;
            public DamageType damageType;
        }

        public class HealEventData : EventData
        {
            public float healAmmount;
            private static HealEventData s_eventData = null;
            /// <summary>
            /// Creates one static instance on first use and overwrites its fields on every later
            /// call, so all callers share the same object. A listener must read the fields during
            /// its callback; a stored reference changes on the next Create.
            /// </summary>
            public static HealEventData Create(IGameRoomPlayer player, float ammount)
            {
                if (s_eventData == null)
                {
                    s_eventData = new HealEventData();
                }
                s_eventData.player = player;
                s_eventData.healAmmount = ammount;
                return s_eventData;
            }
        }

        public class DispelEventData : EventData
        {
            public int modifiersDispeled;
            private static DispelEventData s_eventData = null;
            /// <summary>
            /// Same shared-instance pattern as HealEventData.Create: each call rewrites the one
            /// static object.
            /// </summary>
            public static DispelEventData Create(IGameRoomPlayer player, int count)
            {
                if (s_eventData == null)
                {
                    s_eventData = new DispelEventData();
                }
                s_eventData.player = player;
                s_eventData.modifiersDispeled = count;
                return s_eventData;
            }
        }

        /// <summary>
        /// _OnAttackDamage reads trigger.OwnerAvatarState and trigger.Owner to find the attacker,
        /// and receiver.playerCollision to find a player target.
        /// </summary>
        public class DamageEventData : EventData
        {
            public DamageTrigger trigger;
            public DamageReceiver receiver;
            public float damage;
        }

        public class AttackEventData : EventData
        {
            public DamageType type;
            public bool heavy;
        }

        public class HeroRageEventData : EventData
        {
            private static HeroRageEventData s_eventData = null;
            public HeroRageLevel level;
            /// <summary>
            /// Shared instance. GameEvents calls this with HeroRageLevel.None for the boss, and
            /// with a hero's stored level when reporting success counters.
            /// </summary>
            public static HeroRageEventData Create(IGameRoomPlayer player, HeroRageLevel level)
            {
                if (s_eventData == null)
                {
                    s_eventData = new HeroRageEventData();
                }
                s_eventData.player = player;
                s_eventData.level = level;
                return s_eventData;
            }
        }

        public class RageEventData : EventData
        {
            public float amount;
            public HeroClassType heroClass;
            private static RageEventData s_EventData;

            /// <summary>
            /// Shared instance; all three fields are rewritten on every call.
            /// </summary>
            public static RageEventData Create(IGameRoomPlayer player, float amount, HeroClassType classType)
            {
                if (s_EventData == null)
                {
                    s_EventData = new RageEventData();
                }

                s_EventData.amount = amount;
                s_EventData.heroClass = classType;
                s_EventData.player = player;

                return s_EventData;
            }
        }

        public class AbillityEventData : EventData
        {
            private static AbillityEventData s_EventData;

            /// <summary>
            /// Shared instance carrying only the player.
            /// </summary>
            public static AbillityEventData Create(IGameRoomPlayer player)
            {
                if (s_EventData == null)
                {
                    s_EventData = new AbillityEventData();
                }

                s_EventData.player = player;

                return s_EventData;
            }
        }

        public class DeployableEventData : EventData
        {
            public enum Action
            {
                updateSelection, addItem, removeItem,  openTooltip, closeTooltip, deployItem
            }
            public Action action;
            public DeployerItem.ActiveDeployable deployable;
            public float itemCooldown;
            public float itemMaxCooldown;
            public int currencyCost;

        }

        public class ComboSuccessData : EventData
        {
            public string comboName;
            private static ComboSuccessData s_EventData = null;
            /// <summary>
            /// Shared instance; comboName is stored as passed.
            /// </summary>
            public static ComboSuccessData Create(IGameRoomPlayer player, string comboName)
            {
                if (s_EventData == null)
                {
                    s_EventData = new ComboSuccessData();
                }

                s_EventData.comboName = comboName;
                s_EventData.player = player;

                return s_EventData;
            }
        }

        public class MultikillEventData : EventData
        {
            private static MultikillEventData s_evData;
            public int killCount;
            /// <summary>
            /// The first call fills the new instance through an initializer and later calls assign
            /// the same two fields, so both paths leave the object in the same state.
            /// </summary>
            public static MultikillEventData Create(IGameRoomPlayer player, int kills)
            {
                if (s_evData == null)
                {
                    s_evData = new MultikillEventData { killCount = kills, player = player };
                }
                else
                {
                    s_evData.killCount = kills;
                    s_evData.player = player;
                }
                return s_evData;
            }
        }

        public class InventoryItemEventData : EventData
        {
            public int itemId;
            public int quantity;
        }

        /// <summary>
        /// The announcer looks up levelUpConditionId through GameManagers.LevelUp and forwards the
        /// payload only when that condition exists and is visible.
        /// </summary>
        public class LevelUpEventData : EventData
        {
            public UInt16 levelUpConditionId;
            public Int16 levelUpConditionLevel;
            public bool resyncEvent;
        }

        public class MonsterKillEventData : EventData
        {
            public enum MonsterDesignation
            {
                Basic, Elite, Boss
            }
           
            private static MonsterKillEventData s_data;

            public MonsterDesignation monsterDesignation;

            /// <summary>
            /// Shared instance; the designation overwrites the previous caller's value.
            /// </summary>
            public static MonsterKillEventData Create(IGameRoomPlayer player, MonsterDesignation designation)
            {
                if (s_data == null)
                {
                    s_data = new MonsterKillEventData();
                }
                s_data.player = player;
                s_data.monsterDesignation = designation;
                return s_data;
            }
        }
      
        /// <summary>
        /// Implements IEventData directly rather than deriving from EventData, so a handler that
        /// casts its payload to Events.EventData gets null for this type. Create stores a reference
        /// to the caller's modifiedFields list rather than a copy.
        /// </summary>
        public class ItemDataUpdateEvent : IEventData
        {
            public Inventory.Item item;
            public Inventory.IItemContainer container;
            public IGameRoomPlayer player;
            public List<string> modifiedFields;
            static ItemDataUpdateEvent s_evenData = null;
            public static ItemDataUpdateEvent Create(IGameRoomPlayer player, Inventory.Item item, List<string> modifiedFields)
            {
                if (s_evenData == null)
                    s_evenData = new ItemDataUpdateEvent();
                s_evenData.item = item;
                s_evenData.player = player;
                s_evenData.modifiedFields = modifiedFields;
                return s_evenData;
            }
        }
    }

    /// <summary>
    /// Maps event names to lists of callbacks. Trigger calls them synchronously in registration
    /// order, on the caller's thread.
    /// </summary>
    public class EventsManager : MonoBehaviour
    {
        /// <summary>
        /// A list is created the first time a name is registered, and unregistering leaves the list
        /// in place even when it becomes empty.
        /// </summary>
        protected Dictionary<string, List<Action<IEventData>>> _callbacks = new Dictionary<string, List<Action<IEventData>>>();

        /// <summary>
        /// There is no duplicate check: registering the same delegate twice makes it run twice on
        /// every Trigger.
        /// </summary>
        public void RegisterCallback(string eventName, Action<IEventData> callback)
        {
            List<Action<IEventData>> clist;
            if (!_callbacks.TryGetValue(eventName, out clist))
            {
                clist = new List<Action<IEventData>>();
                _callbacks.Add(eventName, clist);
            }
            clist.Add(callback);
        }

        /// <summary>
        /// List.Remove drops the first equal delegate. Delegates built from the same method on the
        /// same instance compare equal, so passing the same method group again removes the earlier
        /// registration. An unknown name is a no-op.
        /// </summary>
        public void UnregisterCallback(string eventName, Action<IEventData> callback)
        {
            List<Action<IEventData>> clist;
            if (_callbacks.TryGetValue(eventName, out clist))
            {
                clist.Remove(callback);
            }
        }

        /// <summary>
        /// A name with no registered callbacks does nothing. Count is re-read on each pass, so a
        /// callback registered for this same event during dispatch runs in the same pass.
        /// </summary>
        public void Trigger(string eventName, IEventData eventData = null)
        {
            List<Action<IEventData>> clist;
            if (_callbacks.TryGetValue(eventName, out clist))
            {
                for (int i = 0; i < clist.Count; ++i)
                {
                    clist[i].Invoke(eventData);
                }
            }
        }


        /// <summary>
        /// GameEvents and GameEventsAnnouncer read this static in their Start. For objects present
        /// at scene load, Unity runs every Awake before any Start.
        /// </summary>
        private void Awake()
        {
            GameManagers.Events = this;
        }

        /// <summary>
        /// Clears the static unconditionally, so later reads of GameManagers.Events return null.
        /// </summary>
        private void OnDestroy()
        {
            GameManagers.Events = null;
        }
    }

    public class GameEvents : MonoBehaviour
    {
        /// <summary>
        /// Relay channel of the match mode's events.
        /// </summary>
        public const int MODE = 1;

        Coroutine _boringGameCheckRoutine;
        /// <summary>
        /// Damage summed by _OnAttackDamage and reset by BoringGameCheck at the end of each
        /// three-stage cycle.
        /// </summary>
        float _boringGameDamage;
        Coroutine _multikillCounterRoutine;
        /// <summary>
        /// Incremented per hero killed by a boss player in _OnPlayerDeath; BossMultikillCounter
        /// reads it and resets it when a combo ends.
        /// </summary>
        int _bossKills;
        IGameRoomPlayer _bossPlayer;
        IMatchVersusBoss _matchVsBoss;
        /// <summary>
        /// Ensures MultiKill is raised at most once per combo; BossMultikillCounter clears it when
        /// the combo ends.
        /// </summary>
        bool _multikillShout;
        /// <summary>
        /// Set once the first hero kills the boss, so later boss deaths in the same match do not
        /// reassign BossKiller or resend success counters.
        /// </summary>
        bool _bossKilled;
        int _hitsSinceBossRageActivation;
        bool _bossIsRaging;
        int _ragingBossHits;

        /// <summary>
        /// A single miss chain shared by all heroes rather than one per hero. Any rage success or
        /// teamwork combo resets it to 0.
        /// </summary>
        int _heroFailsCounter;
        float _lastRageFailTime;
        float _lastEpicFailTime;


        class RageNoHitsData
        {
            public float time;
            public float damage;

            public RageNoHitsData(float time, float damage)
            {
                this.time = time;
                this.damage = damage;
            }
        } 

        /// <summary>
        /// Per-player rage outcome. isRaging means nothing has landed yet; rageSuccess and
        /// teamworkCombo both mean the rage paid off; notRaging is set when the rage ends.
        /// </summary>
        enum RageState
        {
            notRaging, isRaging, rageSuccess, teamworkCombo
        }

        Dictionary<IGameRoomPlayer, RageState> _ragingTable = new Dictionary<IGameRoomPlayer, RageState>(); 
        /// <summary>
        /// The rage level each hero last reported with a success, read when the boss dies.
        /// </summary>
        Dictionary<IGameRoomPlayer, HeroRageLevel> _ragingLevels = new Dictionary<IGameRoomPlayer, HeroRageLevel>();

        /// <summary>
        /// Only the master subscribes to match state, so on other peers this component never starts
        /// its coroutines or its event subscriptions. _matchVsBoss is null when the mode does not
        /// implement IMatchVersusBoss.
        /// </summary>
        private void Start()
        {
            if (GameManagers.Match.IsMaster())
            {
                GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
            }

            _matchVsBoss = GameManagers.Match.Mode as IMatchVersusBoss;
        }

        private void _OnMatchStateChanged(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.PLAY:
                _bossKilled = false;
                _bossKills = 0;
                _ragingBossHits = 0;
                _ragingTable.Clear();

                // A running routine is stopped before a new one starts, so a repeated PLAY does
                // not leave two copies counting.
                if (_boringGameCheckRoutine != null)
                {
                    StopCoroutine(_boringGameCheckRoutine);
                }

                _boringGameCheckRoutine = StartCoroutine(BoringGameCheck());


                if (_multikillCounterRoutine != null)
                {
                    StopCoroutine(_multikillCounterRoutine);
                }

                _multikillCounterRoutine = StartCoroutine(BossMultikillCounter());

                // RegisterCallback does not skip duplicates, so this relies on RESET unregistering
                // before the next PLAY.
                _RegisterCallbacks();
                break;

                case MatchManager.State.RESET:
                    if (_boringGameCheckRoutine != null)
                    {
                        StopCoroutine(_boringGameCheckRoutine);
                    }

                    if (_multikillCounterRoutine != null)
                    {
                        StopCoroutine(_multikillCounterRoutine);
                    }

                    _UnregisterCallbacks();
                break;
            }
        }

        /// <summary>
        /// Runs three stages per cycle, each waiting its own configured time. Damage keeps
        /// accumulating across stages. If the total reaches the threshold after any wait, the cycle
        /// ends early; otherwise the stage index 0, 1 or 2 is raised as LowDamageThroughput.
        /// Example with waits 20, 15 and 10 and a threshold of 100: 40 damage by 20s fires stage 0.
        /// A total of 80 by 35s fires stage 1. A total of 150 by 45s breaks instead, the total
        /// resets to 0, and the next cycle begins again at stage 0.
        /// </summary>
        private IEnumerator BoringGameCheck()
        {
            // The same payload object is reused on every trigger, so listeners see only the
            // current stage value.
            IntEventData eventData = new IntEventData(0);
            _bossKills = 0;
            _ragingBossHits = 0;
            while (true)
            {
                for (int i = 0; i < 3; ++i)
                {
                    float waitTime=0;
                    switch(i)
                    {
                        case 0:
                        waitTime = MatchMode.Parameters.gameplayEvents.boringGameTime_1;
                        break;

                        case 1:
                        waitTime = MatchMode.Parameters.gameplayEvents.boringGameTime_2;
                        break;

                        case 2:
                        waitTime = MatchMode.Parameters.gameplayEvents.boringGameTime_3;
                        break;
                    }
                    
                    yield return new WaitForSeconds(waitTime);

                    if (_boringGameDamage >= MatchMode.Parameters.gameplayEvents.boringGameDamage)
                    {
                        break;
                    }
                    eventData.value = i;
          
                    GameManagers.Events.Trigger(Events.c_lowDamageThroughput, eventData);
                }

                // Reached both after the early break and after stage 2 fires, so every new cycle
                // measures damage from zero.
                _boringGameDamage = 0;
            }
        }

        /// <summary>
        /// Waits for the first boss kill, then keeps extending by one time window as long as the
        /// kill count grew during the last window. When a window passes with no new kill, the combo
        /// ends. Because lastKillCount starts at 0, the first check always counts as growth, so a
        /// combo lasts at least two windows. Example with a 3s window and a threshold of 3: a kill
        /// at 0s and a kill at 2s give a count of 2 at 3s. A third kill at 5s makes the count 3 at
        /// 6s. At 9s the count is unchanged, so MultiKillScore fires with 3.
        /// </summary>
        private IEnumerator BossMultikillCounter()
        {
            int lastKillCount = 0;
            while (true)
            {
                yield return new WaitUntil(() => _bossKills > 0);
                yield return new WaitForSeconds(MatchMode.Parameters.gameplayEvents.comboDeathsTimeFrame);
                // check if kill count is bigger than last iteration
                if (_bossKills > lastKillCount)
                {
                    lastKillCount = _bossKills;
                }
                else
                {
                    // end combo

                    if (lastKillCount >= MatchMode.Parameters.gameplayEvents.comboDeathsCount)
                    {
                        Events.MultikillEventData multiKillEventData = Events.MultikillEventData.Create(_bossPlayer, lastKillCount);
                        GameManagers.Events.Trigger(Events.c_multiKillScore, multiKillEventData);
                    }

                    // Resetting here lets the WaitUntil above block again until the next boss kill
                    // starts a new combo.
                    _bossKills = 0;
                    lastKillCount = 0;
                    _multikillShout = false;
                }
                yield return null;
            }
        }

        /// <summary>
        /// The method groups here must match those in _UnregisterCallbacks exactly, or List.Remove
        /// will not find the registered delegates.
        /// </summary>
        private void _RegisterCallbacks()
        {
            GameManagers.Events.RegisterCallback(Events.c_playerDeath, _OnPlayerDeath);
            GameManagers.Events.RegisterCallback(Events.c_rageAbilityStart, _OnRageStart);
            GameManagers.Events.RegisterCallback(Events.c_rageAbilityEnd, _OnRageEnd);
            GameManagers.Events.RegisterCallback(Events.c_damageTaken, _OnAttackDamage);
            GameManagers.Events.RegisterCallback(Events.c_RageAbilitySuccess, _OnRageSuccess);
            GameManagers.Events.RegisterCallback(Events.c_playerTeamwork, _OnRageTeamworkCombo);
        }

        private void _UnregisterCallbacks()
        {
            GameManagers.Events.UnregisterCallback(Events.c_playerDeath, _OnPlayerDeath);
            GameManagers.Events.UnregisterCallback(Events.c_rageAbilityStart, _OnRageStart);
            GameManagers.Events.UnregisterCallback(Events.c_rageAbilityEnd, _OnRageEnd);
            GameManagers.Events.UnregisterCallback(Events.c_damageTaken, _OnAttackDamage);
            GameManagers.Events.UnregisterCallback(Events.c_RageAbilitySuccess, _OnRageSuccess);
            GameManagers.Events.UnregisterCallback(Events.c_playerTeamwork, _OnRageTeamworkCombo);
        }

        /// <summary>
        /// A HERO killed by a BOSS-faction player counts as a boss kill; a BOSS-faction player
        /// dying counts as the boss dying. The cast is not null-checked, so any other payload type
        /// on PlayerDeath throws.
        /// </summary>
        private void _OnPlayerDeath(IEventData data)
        {
            Events.DeathEventData ideathData = data as Events.DeathEventData;
            if (ideathData.player.Faction == PlayerFaction.HERO && ideathData.killer != null && ideathData.killer.Faction == PlayerFaction.BOSS)
            {
                // boss kill
                _bossKills++;
                _bossPlayer = ideathData.killer;

                // Trigger runs synchronously, so this re-enters _OnRageSuccess, which marks the
                // boss as rageSuccess. When the boss's rage ends, _OnRageEnd then raises
                // RageAbilitySuccessCounter instead of a miss.
                if (_bossIsRaging)
                {
                    GameManagers.Events.Trigger(Events.c_RageAbilitySuccess, Events.HeroRageEventData.Create(ideathData.killer, HeroRageLevel.None));
                }
                // Raised as soon as the count reaches the threshold during the combo. The score
                // event with the final count comes later from BossMultikillCounter.
                if (_bossKills >= MatchMode.Parameters.gameplayEvents.comboDeathsCount && !_multikillShout)
                {
                    Events.MultikillEventData eventData = Events.MultikillEventData.Create(_bossPlayer, _bossKills);
                    GameManagers.Events.Trigger(Events.c_multiKill, eventData);
                    _multikillShout = true;
                }
            }
            
            if (ideathData.player.Faction == PlayerFaction.BOSS)
            {
                // boss death

                PlayerEntity killerAvatar = PlayerEntity.GetPlayerEntity(ideathData.killer);
                // Only the first hero kill of the boss is recorded. Every player whose rage
                // currently counts as a success and who has a stored level then gets a
                // RageAbilitySuccessCounter with that level. Teamwork entries with no stored level
                // are skipped.
                if (killerAvatar != null && killerAvatar.character.RoomPlayer.Faction == PlayerFaction.HERO && !_bossKilled)
                {
                    ((BossVsVikingsMode)GameManagers.Match.Mode).BossKiller = killerAvatar.character.RoomPlayer;
                    _bossKilled = true;

                    foreach (var kvp in this._ragingTable)
                    {
                        if (kvp.Value == RageState.rageSuccess || kvp.Value == RageState.teamworkCombo)
                        {
                            if (this._ragingLevels.ContainsKey(kvp.Key))
                            {
                                GameManagers.Events.Trigger(Events.c_rageAbilitySuccessCounter, Events.HeroRageEventData.Create(kvp.Key, this._ragingLevels[kvp.Key]));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the player as raging, overwriting any earlier success so each activation is judged
        /// on its own. A boss start also sets _bossIsRaging, which _OnPlayerDeath checks.
        /// </summary>
        private void _OnRageStart(IEventData data)
        {
            Events.EventData evData = data as Events.EventData;
            if (evData == null || evData.player == null)
            {
                return;
            }
            if (!_ragingTable.ContainsKey(evData.player))
            {
                _ragingTable.Add(evData.player, RageState.isRaging);
            }
            else
            {
                _ragingTable[evData.player] = RageState.isRaging;
            }
            if (evData.player.Faction == PlayerFaction.BOSS)
            {
                _bossIsRaging = true;
            }
            Events.AttackEventData attackData = new Events.AttackEventData();

            attackData.type = DamageType.RageAttack;
            attackData.player = evData.player;
        }

        /// <summary>
        /// A rage end for a player with no table entry records notRaging, logs a warning and
        /// returns without raising any miss or success event.
        /// </summary>
        private void _OnRageEnd(IEventData data)
        {
            Events.EventData evData = data as Events.EventData;
            if (evData == null || evData.player == null)
            {
                return;
            }
            if (!_ragingTable.ContainsKey(evData.player))
            {
                if(!_ragingTable.ContainsKey(evData.player))
                {
                    _ragingTable.Add(evData.player, RageState.notRaging);
                }
                else
                {
                    _ragingTable[evData.player] = RageState.notRaging;
                }
                UnityEngine.Debug.LogWarning(evData.player + " has ended it's rage ability, but it was not started before");
                return;
            }
            // Nothing landed during this rage. A boss miss is announced at once, while hero misses
            // only count toward the shared chain below.
            if(_ragingTable[evData.player] == RageState.isRaging)
            {
                if (evData.player.Faction == PlayerFaction.BOSS)
                {
                    GameManagers.Events.Trigger(Events.c_rageAbilityMiss, data);
                }
                else
                {
                    // The chain is ignored until the cooldown since the last announced hero miss
                    // has passed. Both timestamps start at 0, so misses before Time.time exceeds
                    // the cooldown are not counted.
                    if (_lastEpicFailTime + MatchMode.Parameters.gameplayEvents.heroRageNoHitsEventCooldown < Time.time)
                    {
                        // The time frame is measured from the previous miss, so the chain can
                        // slide. Example with a 10s frame and a count of 3: misses at 100s, 105s
                        // and 112s reach 3 and fire RageAbilityMiss. A miss at 100s followed by
                        // one at 115s restarts the chain at 1.
                        if (_lastRageFailTime + MatchMode.Parameters.gameplayEvents.heroRageNoHitsTimeFrame > Time.time)
                        {
                            _lastRageFailTime = Time.time;
                            _heroFailsCounter++;
                            if (_heroFailsCounter == MatchMode.Parameters.gameplayEvents.heroRageNoHitsCount)
                            {
                                GameManagers.Events.Trigger(Events.c_rageAbilityMiss, data);
                                _lastEpicFailTime = Time.time;
                            }
                        }
                        else
                        {
                            _lastRageFailTime = Time.time;
                            _heroFailsCounter = 1;
                        }

                    }
                }
            }
            else if (_ragingTable[evData.player] == RageState.rageSuccess || _ragingTable[evData.player] == RageState.teamworkCombo)
            {
                // A rage that succeeded or formed a teamwork combo forwards the end payload
                // unchanged as the success counter event.
                GameManagers.Events.Trigger(Events.c_rageAbilitySuccessCounter, data);
                
            }
            


        // Reached only for players already in the table, whatever the outcome, so the next start
        // begins from a clean state.
        _ragingTable[evData.player] = RageState.notRaging;



            if (evData.player.Faction == PlayerFaction.BOSS)
            {
                _bossIsRaging = false;
            }
        }

        /// <summary>
        /// Any success, from a hero or the boss, clears the shared hero miss chain. The rage level
        /// is stored on every hero success, but only if the payload is a
        /// HeroRageEventData.
        /// </summary>
        private void _OnRageSuccess(IEventData data)
        {
            _heroFailsCounter = 0;
            Events.EventData evData = data as Events.EventData;
            if (evData == null || evData.player == null)
            {
                return;
            }
            if (!_ragingTable.ContainsKey(evData.player))
            {
                _ragingTable.Add(evData.player, RageState.rageSuccess);
            }
            else
            {
                _ragingTable[evData.player] = RageState.rageSuccess;
            }

            if (evData.player.Faction == PlayerFaction.HERO)
            {
                Events.HeroRageEventData heroEvData = data as Events.HeroRageEventData;
                if (heroEvData != null)
                {
                    // The level is only stored for heroes, and _OnPlayerDeath needs it before it
                    // reports a success counter when the boss dies.
                    _ragingLevels[evData.player] = heroEvData.level;
                }
            }


        }

        /// <summary>
        /// Overwrites any prior state with teamworkCombo. _OnRageEnd then treats it like a success,
        /// but no rage level is stored for the player.
        /// </summary>
        private void _OnRageTeamworkCombo(IEventData data)
        {
            _heroFailsCounter = 0;
            Events.EventData evData = data as Events.EventData;
            if (!_ragingTable.ContainsKey(evData.player))
            {
                _ragingTable.Add(evData.player, RageState.teamworkCombo);
                return;
            }

            _ragingTable[evData.player] = RageState.teamworkCombo;
        }

        /// <summary>
        /// Only damage whose trigger has an owner avatar state is counted. It is added to the
        /// low-damage total before the _bossKilled check, so damage still counts after the boss
        /// dies.
        /// </summary>
        private void _OnAttackDamage(IEventData data)
        {
            Events.DamageEventData dmgData = data as Events.DamageEventData;
            if (dmgData != null && dmgData.trigger.OwnerAvatarState != null)
            {
                _boringGameDamage += dmgData.damage;

                if (_bossKilled)
                {
                    return;
                }

                PlayerEntity killer = PlayerEntity.GetPlayerEntity(dmgData.trigger.Owner);
                // While the boss is alive, each time a hero damages a player who is not yet dead,
                // that hero's room player is written to the mode's BossKiller. Damage to targets
                // without a player collision is ignored.
                if (killer != null && killer.AvatarState.player.character.RoomPlayer.Faction == PlayerFaction.HERO)
                {
                    if (dmgData.receiver.playerCollision == null)
                    {
                        // only care about player kills, ignore deployable kills
                        return;
                    }
                    if (dmgData.receiver.playerCollision.owner.avatar.AvatarState.CurrentState != AvatarState.State.Dead)
                    {
                        IGameRoomPlayer rp = killer.character.RoomPlayer;
                        if (_matchVsBoss != null)
                        {
                            _matchVsBoss.BossKiller = rp;
                        }

                        _bossKilled = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every peer listens on the relay channel, but only the master subscribes to local events and
    /// sends relay messages. Peers play announcer sounds from those messages, and non-master peers
    /// re-raise feed messages as local events.
    /// </summary>
    public class GameEventsAnnouncer : MonoBehaviour
    {
        protected IEventsRelay _eventsRelay;
        protected IEventsRelayChannel _announcerEventsChannel;

        public enum AnnouncerEvent
        {
            None = 0, Gankorama = 1, SlowMotion = 2, Sickness = 3, BossRage = 4, SuddenDeath = 5, TimesUp = 6
        }

        /// <summary>
        /// Message ids on the relay channel, switched on in _OnEvent. e_announcerPlay carries an
        /// IntEventData holding a SoundManager.AnnouncerEvent value, and e_killFeed carries three
        /// or five ints.
        /// </summary>
        public const int e_announcerPlay = 1;
        public const int e_announcerEvent = 2;
        public const int e_killFeed = 3;
        public const int e_levelUpFeed = 4;

        private void Start()
        {
            // Requires an IEventsRelay component on the same GameObject.
            _eventsRelay = GetComponent<IEventsRelay>();
            _announcerEventsChannel = _eventsRelay.AddChannel(3);
            _announcerEventsChannel.AddListener(_OnEvent);

            if (GameManagers.Match.IsMaster())
            {
                GameManagers.Events.RegisterCallback(Events.c_lowDamageThroughput, _BoringGame);
                GameManagers.Events.RegisterCallback(Events.c_rageAbilityMiss, _RageAbilityMiss);
                GameManagers.Events.RegisterCallback(Events.c_multiKill, _MultiKill);
                GameManagers.Events.RegisterCallback(Events.c_PlayerComboFail, _ComboFail);
                GameManagers.Events.RegisterCallback(Events.c_timesUp, _TimesUp);
                GameManagers.Events.RegisterCallback(Events.c_suddenDeath, _SuddenDeath);
                GameManagers.Events.RegisterCallback(Events.c_playerDeath, _OnPlayerDeath);
                GameManagers.Events.RegisterCallback(Events.c_characterLevelUp, _OnPlayerLevelUp);
            }
        }

        private void _TimesUp(IEventData obj)
        {
            _announcerEventsChannel.TriggerEvent(e_announcerPlay, new IntEventData((int)SoundManager.AnnouncerEvent.TimesUp));
        }

        private void _SuddenDeath(IEventData obj)
        {
            _announcerEventsChannel.TriggerEvent(e_announcerPlay, new IntEventData((int)SoundManager.AnnouncerEvent.SuddenDeath));
        }

        /// <summary>
        /// For the feed messages the master breaks out early, because it already raised the
        /// original local events. Re-raising them there would deliver each one twice to local
        /// listeners.
        /// </summary>
        private void _OnEvent(int eventId, IEventData eventData)
        {
            switch (eventId)
            {
                case e_announcerPlay:
                // The int sent by the master is cast back to the announcer sound enum that
                // produced it.
                SoundManager.Play((SoundManager.AnnouncerEvent)(eventData as IntEventData).value);
                break;

                case e_announcerEvent:
                    if (GameManagers.Match.IsMaster())
                    {
                        break;
                    }
                    GameManagers.Events.Trigger(Events.c_announcerEventsLocal, eventData);
                break;

                case e_killFeed:
                    {
                        if (GameManagers.Match.IsMaster())
                        {
                            break;
                        }
                        // Decodes the layout built by _OnPlayerDeath: [0] and [1] are the victim's
                        // GroupId and localId, [2] is the damage type, and [3] and [4] are the
                        // killer's ids when more than three values were sent.
                        IntArrayEventData ievData = eventData as IntArrayEventData;
                        if (ievData == null)
                        {
                            break;
                        }
                        IGameRoomPlayer player = GameManagers.Room.FindPlayer(p => p.GroupId == ievData[0] && p.Description.localId == ievData[1]);
                        DamageType dmgType = (DamageType)ievData[2];
                        IGameRoomPlayer killer = null;
                        if (ievData.Length > 3)
                        {
                            killer = GameManagers.Room.FindPlayer(p => p.GroupId == ievData[3] && p.Description.localId == ievData[4]);
                        }
                        Events.DeathEventData deathEventData = new Events.DeathEventData { damageType = dmgType, killer = killer, player = player };
                        GameManagers.Events.Trigger(Events.c_playerDeath, deathEventData);
                    }
                break;

                case e_levelUpFeed:
                {
                    if (GameManagers.Match.IsMaster())
                    {
                        break;
                    }
                    GameManagers.Events.Trigger(Events.c_characterLevelUp, eventData);
                }
                break;
            }
        }

        /// <summary>
        /// Maps stages 0 to 2 from BoringGameCheck to their three sounds; any other value plays
        /// nothing.
        /// </summary>
        private void _BoringGame(IEventData data)
        {
            switch ((data as IntEventData).value)
            {
                case 0:
                _announcerEventsChannel.TriggerEvent(e_announcerPlay, new IntEventData((int)SoundManager.AnnouncerEvent.BoringGame_1));
                break;
                
                case 1:
                _announcerEventsChannel.TriggerEvent(e_announcerPlay, new IntEventData((int)SoundManager.AnnouncerEvent.BoringGame_2));
                break;

                case 2:
                _announcerEventsChannel.TriggerEvent(e_announcerPlay, new IntEventData((int)SoundManager.AnnouncerEvent.BoringGame_3));
                break;
            }
        }

        private void _RageAbilityMiss(IEventData data)
        {
            if ((data as Events.EventData).player.Faction == PlayerFaction.BOSS)
            {
                _announcerEventsChannel.TriggerEvent(e_announcerPlay, new IntEventData((int)SoundManager.AnnouncerEvent.BossRageNoHits));
            }
            else
            {
                _announcerEventsChannel.TriggerEvent(e_announcerPlay, new IntEventData((int)SoundManager.AnnouncerEvent.HeroRageNoHits));
            }
        }

        /// <summary>
        /// The same sound plays whatever the kill count in the payload.
        /// </summary>
        private void _MultiKill(IEventData data)
        {
            _announcerEventsChannel.TriggerEvent(e_announcerPlay, new IntEventData((int)SoundManager.AnnouncerEvent.HeroComboDeaths));
        }

        /// <summary>
        /// Only hero combo failures are announced, and they reuse the hero rage-miss sound.
        /// </summary>
        private void _ComboFail(IEventData data)
        {
            if ((data as Events.EventData).player.Faction == PlayerFaction.HERO)
            {
                _announcerEventsChannel.TriggerEvent(e_announcerPlay, new IntEventData((int)SoundManager.AnnouncerEvent.HeroRageNoHits));
            }
        }

        /// <summary>
        /// Forwards the original payload unchanged, and only for a level-up condition that exists
        /// and is visible.
        /// </summary>
        private void _OnPlayerLevelUp(IEventData data)
        {
            Events.LevelUpEventData ilevUpData = data as Events.LevelUpEventData;
            if (ilevUpData == null)
            {
                return;
            }
            LevelUp.LevelUpCondition levUpData = GameManagers.LevelUp.GetLevelUpData(ilevUpData.levelUpConditionId);
            if (levUpData == null || !levUpData.visible)
            {
                return;
            }
            if (levUpData.visible)
            {
                _announcerEventsChannel.TriggerEvent(e_levelUpFeed, data);
            }
        }

        /// <summary>
        /// Flattens a death into ints that can cross the relay. The array length tells receivers
        /// whether a killer is present. Example: a victim with GroupId 2 and localId 1 and no
        /// killer becomes [2, 1, damageType].
        /// </summary>
        private void _OnPlayerDeath(IEventData data)
        {
            Events.DeathEventData deathData = data as Events.DeathEventData;

            if (deathData == null)
            {
                return;
            }

            if (deathData.player == null)
            {
                return;
            }

            IntArrayEventData evData;
            if (deathData.killer == null)
            {
                evData = new IntArrayEventData(3);
                evData.values[0] = deathData.player.GroupId;
                evData.values[1] = deathData.player.Description.localId;
                evData.values[2] = (int)deathData.damageType;
            }
            else
            {
                evData = new IntArrayEventData(5);
                evData.values[0] = deathData.player.GroupId;
                evData.values[1] = deathData.player.Description.localId;
                evData.values[2] = (int)deathData.damageType;
                evData.values[3] = deathData.killer.GroupId;
                evData.values[4] = deathData.killer.Description.localId;
            }
            _announcerEventsChannel.TriggerEvent(e_killFeed, evData);
        }

    }
}
