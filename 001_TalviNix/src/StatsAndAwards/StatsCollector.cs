/*
 * Collects per-player match statistics from gameplay events and compiles them into one match
 * summary. Start builds a fresh table of the room's players and subscribes the event handlers.
 * Each handler casts its event data, picks a stat name from faction, class, damage type or name
 * text, and adds a stat to that player's entry through the indexer, which also creates entries
 * while collection runs. Stop unsubscribes the handlers but keeps the table. StatsDump records the
 * end time and device id, then blocks the caller while a worker thread adds score and duration
 * stats and copies every entry into a PlayerStatsCollection; afterwards the worker uploads the
 * collection and passes it to the supplied callback.
 */
using TalviNix.LevelUp;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    /// <summary>
    /// This must be instantiated somewhere to work at all. Also not cleaned up for now.
    /// </summary>
    public class StatsCollector
    {
        #region Fields
        /// <summary>
        /// The dictionary that associates a player with their stats values. Works for both Heroes AND Monsters.
        /// </summary>
        protected Dictionary<IGameRoomPlayer, PlayerGameplayStats> _playerStats;

        /// <summary>
        /// Used to decide what hero deserves the Boss Killer award. 
        /// </summary>
        public IGameRoomPlayer bossLastHit;

        /// <summary>
        /// Worker that compiles and delivers a dump. It is kept so that a later StatsDump can join
        /// it before the shared fields below are overwritten.
        /// </summary>
        private Thread _dumpingThread;
        /// <summary>
        /// Blocks StatsDump's caller until the worker is done with _playerStats. It is reset before
        /// each worker starts and set in the worker's finally block, so it opens even when
        /// compilation throws.
        /// </summary>
        private readonly ManualResetEvent _dumpCompiled = new ManualResetEvent(false);
        /// <summary>
        /// Last compiled collection. The worker writes it, then hands it to the database and to the
        /// callback.
        /// </summary>
        private PlayerStatsCollection _dump;
        /// <summary>
        /// Callback for the current dump. Each StatsDump call replaces it rather than adding to it,
        /// and it is invoked on the worker thread.
        /// </summary>
        private Action<PlayerStatsCollection> _onPlayerStatsReady;
        /// <summary>
        /// Device id and end time are read on the calling thread inside StatsDump; the worker only
        /// reads these copies.
        /// </summary>
        private string _deviceId;
        /// <summary>
        /// Set by SelfReset. Both CurrentDuration and the dump's duration are measured from it in
        /// Time.time seconds.
        /// </summary>
        private float _startTime;
        private float _endTime;

        /// <summary>
        /// True between Start and Stop. It decides whether the indexer creates missing entries, and
        /// it makes repeated Start or Stop calls do nothing.
        /// </summary>
        private bool _isRunning;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Get a set of stats for a player.
        /// </summary>
        /// <param name="player">The player to query for.</param>
        /// <returns>The stats object that contains all stats for the player.</returns>
        public PlayerGameplayStats this[IGameRoomPlayer player]
        {
            get
            {
                // While collecting, an unknown player gets a new entry through AddPlayer, so
                // handlers always get an entry for the player they report. After Stop the table is
                // frozen: a known player returns their entry and an unknown one returns null. In
                // both cases _playerStats must already exist, which SelfReset (run by Start)
                // ensures.
                if (_isRunning == true)
                {
                    return AddPlayer(player);
                }

                PlayerGameplayStats value = null;
                _playerStats.TryGetValue(player, out value);
                return value;
            }
        }
        /// <summary>
        /// Seconds since the last SelfReset, read live from Time.time. For example, a reset at 12.5
        /// read at 72.5 gives 60. Unlike the dump's duration, it keeps growing after Stop.
        /// </summary>
        public float CurrentDuration
        {
            get { return Time.time - _startTime; }
        }
        #endregion Properties

        #region Methods
        public void Start()
        {
            // A second Start while running is ignored, so stats are not wiped and handlers are not
            // registered twice.
            if (_isRunning == true)
            {
                return;
            }

            // The reset comes before registering, so no event lands in a table that is about to be
            // replaced. It also gives the room's current players entries from the start.
            SelfReset();

            _RegisterCallbacks();

            _isRunning = true;
        }

        public void Stop()
        {
            // Stop does nothing when not running, so each unregister pairs with exactly one
            // register.
            if (_isRunning == false)
            {
                return;
            }

            // The stats table is kept after Stop so StatsDump and the indexer can still read it;
            // only a later Start or SelfReset replaces it.
            _isRunning = false;

            _UnregisterCallbacks();
        }

        public void StatsDump(Action<PlayerStatsCollection> OnPlayerStatsReadyThread)
        {
            // Only one dump runs at a time: a dump still in flight is finished before the callback
            // and the timing fields are overwritten for the new one.
            if (_dumpingThread != null && _dumpingThread.IsAlive)
            {
                _dumpingThread.Join();
            }

            // Clearing and then adding leaves exactly this one delegate and drops the previous
            // dump's callback. A null argument leaves none, and the worker then skips the
            // callback.
            _onPlayerStatsReady = null;
            _onPlayerStatsReady += OnPlayerStatsReadyThread;

            // End time and device id come from Unity APIs that are read from the main thread, so
            // they are captured here before the worker starts. The worker uses only the copied
            // fields.
            _endTime = Time.time;
            _deviceId = SystemInfo.deviceUniqueIdentifier;

            // Reset must happen before the thread starts; otherwise WaitOne could pass on the
            // signal left by the previous dump before this worker has compiled anything.
            _dumpCompiled.Reset();
            _dumpingThread = new Thread(StatsDumpTask);
            _dumpingThread.Start();

            // Gameplay events arrive on this thread, so hold them back until the worker has
            // finished reading and updating the player stats.
            _dumpCompiled.WaitOne();
        }

        /// <summary>
        /// Runs on the worker thread. The try block reads and writes the same stats the event
        /// handlers use, which is why the caller waits for it. The upload and callback after the
        /// finally block run while the caller has already resumed, so the callback is not on
        /// Unity's main thread.
        /// </summary>
        private void StatsDumpTask()
        {
            try
            {
                // Duration is the captured end time minus the start time; for example, SelfReset
                // at 10 and StatsDump at 190 gives 180 seconds. The map is the selected map's name
                // or, when no map data is returned, the selection index as text.
                _dump = new PlayerStatsCollection
                {
                    duration = _endTime - _startTime,
                    deviceId = _deviceId,
                    map = GameManagers.Match.GetSelectedMapData() != null ? GameManagers.Match.GetSelectedMapData().name : GameManagers.Match.GetMapSelectionIndex().ToString(),
                    result = GameManagers.Match.Mode.Result,
                    winningTeamId = GameManagers.Match.Mode.GetWinningTeam(),
                    isOnline = GameManagers.ModeManager.IsOnlineMode(),
                    matchTime = GetSystemTime(),
                    buildId = PlatformManager.Instance.GetBuildDescription(),
                    playerStats = new List<PlayerGameplayStats>()
                };

                // In boss matches the boss killer is credited with at least one KillCount. The
                // stat is added only when the killer has none, so an existing count is left
                // unchanged.
                IMatchVersusBoss bossKiller = GameManagers.Match.Mode as IMatchVersusBoss;
                if (bossKiller != null && bossKiller.BossKiller != null)
                {
                    if (this[bossKiller.BossKiller].GetGameplayStat("KillCount") == null)
                        this[bossKiller.BossKiller].AddGameplayStat(SpecialActionStats.Create("KillCount", 1));
                }

                // Either cast may succeed independently. Each non-null interface adds its own
                // score stat for every player in the loop below.
                IMatchWithTeamScore teamsScoringMatch = GameManagers.Match.Mode as IMatchWithTeamScore;
                IMatchWithPlayerScore playersScoringMatch = GameManagers.Match.Mode as IMatchWithPlayerScore;

                // Compile the player statistics into a Dump collection. 
                foreach (KeyValuePair<IGameRoomPlayer, PlayerGameplayStats> u in _playerStats)
                {
                    // The key already exists, so the indexer here never inserts one and the
                    // dictionary is not changed during enumeration. this[u.Key] is the same object
                    // as u.Value, so the stats added here appear in the dump.
                    if (teamsScoringMatch != null)
                        this[u.Key].AddGameplayStat(SpecialActionStats.Create("TeamScore", teamsScoringMatch.GetTeamScore(u.Key.TeamId)));

                    if (playersScoringMatch != null)
                        this[u.Key].AddGameplayStat(SpecialActionStats.Create("PlayerScore", playersScoringMatch.GetPlayerScore(u.Key)));

                    // Every player gets the same MatchDuration, equal to the dump's duration in
                    // seconds.
                    this[u.Key].AddGameplayStat(SpecialCounterStats.Create("MatchDuration", _dump.duration));

                    // Players appear in the dump in the dictionary's enumeration order.
                    _dump.playerStats.Add(u.Value);
                }
            }
            finally
            {
                // Setting the event in finally releases StatsDump's caller whether or not
                // compilation threw. If it threw, the exception ends this thread and the upload
                // and callback below are skipped.
                _dumpCompiled.Set();
            }

            // Uploads only when a database manager instance is available. The dump is serialised
            // to JSON through RestDBDataJson before it is handed to AddMatchStats.
            if (DatabaseManager.Instance)
            {
                DatabaseManager.Instance.AddMatchStats(new RestDBDataJson(_dump).ToJson());
            }

            // The callback runs once per dump, after the upload, on this worker thread.
            if (_onPlayerStatsReady != null)
            {
                _onPlayerStatsReady(_dump);
            }
        }

        /// <summary>
        /// Returns a datetime for usage with database match data
        /// </summary>
        /// <returns> date and time in  string format </returns>
        private static string GetSystemTime()
        {
            // Local clock time as two-digit day, month and year separated by dots, then 24-hour
            // hours and minutes, with no seconds or time zone.
            return DateTime.Now.ToString("dd.MM.yy HH:mm");
        }

        public void SelfReset()
        {
            // Restarts the clock used by CurrentDuration and by the dump's duration.
            _startTime = Time.time;

            // we should start fresh everythime
            _playerStats = new Dictionary<IGameRoomPlayer, PlayerGameplayStats>();

            // Seeds an entry for each room index from 0 up to GetPlayerCount(true) minus 1,
            // re-reading the count on every pass. Players who appear later get entries on first
            // use while running.
            for (int counter = 0; counter < GameManagers.Room.GetPlayerCount(true); counter++)
            {
                IGameRoomPlayer player = GameManagers.Room.GetPlayer(counter);
                AddPlayer(player);
            }
        }

        public PlayerGameplayStats AddPlayer(IGameRoomPlayer player)
        {
            // Adds only on first sight, so repeated calls for one player return the same stats
            // object with its values intact. A new entry snapshots AI level, slot, avatar id,
            // gadget id and name at this moment.
            if (_playerStats.ContainsKey(player) == false)
            {
                PlayerGameplayStats newPlayerStats = new PlayerGameplayStats(player, player.Description.aiLevel, player.SlotId, GameManagers.Characters.GetPlayerCharacter(player).Description.avatarId, GameManagers.Characters.GetPlayerCharacter(player).Description.gadgetId, player.Description.name);
                _playerStats.Add(player, newPlayerStats);
                return newPlayerStats;
            }

            return _playerStats[player];
        }
        #endregion Methods

        #region Events

        /// <summary>
        /// Subscribes each handler to one named event. This list must stay identical to
        /// _UnregisterCallbacks, because Stop removes only what is listed there. Overrides should
        /// change both methods as a pair.
        /// </summary>
        protected virtual void _RegisterCallbacks()
        {
            GameManagers.Events.RegisterCallback("PlayerDeath", _OnPlayerDeath);
            GameManagers.Events.RegisterCallback("PlayerEvade", _OnPlayerEvade);
            GameManagers.Events.RegisterCallback("RageAbilityStart", _OnRageAbilityStart);
            GameManagers.Events.RegisterCallback("AttackDamage", _OnDamageTaken);
            GameManagers.Events.RegisterCallback("RageAbilityMiss", _OnRageAbilityMiss);
            GameManagers.Events.RegisterCallback("PlayerUpgrade", _OnPlayerUpgrade);
            GameManagers.Events.RegisterCallback("MultiKillScore", _MultiKill);
            GameManagers.Events.RegisterCallback("AttackAttempt", _AttackAttempt);
            GameManagers.Events.RegisterCallback("RageChanged", _RageChanged);
            GameManagers.Events.RegisterCallback("ComboSuccess", _ComboSuccess);
            GameManagers.Events.RegisterCallback("AttackHit", _OnAttackHit);
            GameManagers.Events.RegisterCallback("ClassAbilityStart", _OnSpecialAbilityUse);
            GameManagers.Events.RegisterCallback("RageAbilitySuccessCounter", _OnRageSuccess);
            GameManagers.Events.RegisterCallback("TeamworkSuccess", _OnRageTeamwork);
            GameManagers.Events.RegisterCallback("PlayerPerfectEvade", _OnPerfectEvade);
            GameManagers.Events.RegisterCallback("ModifierDispeled", _OnModifierDispel);
            GameManagers.Events.RegisterCallback("HealDelivered", _OnHealRecived);
            GameManagers.Events.RegisterCallback("HealLost", _OnHealLost);
            GameManagers.Events.RegisterCallback("LvlUp", _OnLevelUp);
            GameManagers.Events.RegisterCallback("DeploEve", _OnDeployableEvent);
            GameManagers.Events.RegisterCallback("MonsterKilled", _OnMonsterKilled);
        }

        /// <summary>
        /// Mirrors _RegisterCallbacks name for name and handler for handler.
        /// </summary>
        protected virtual void _UnregisterCallbacks()
        {
            GameManagers.Events.UnregisterCallback("PlayerDeath", _OnPlayerDeath);
            GameManagers.Events.UnregisterCallback("PlayerEvade", _OnPlayerEvade);
            GameManagers.Events.UnregisterCallback("RageAbilityStart", _OnRageAbilityStart);
            GameManagers.Events.UnregisterCallback("AttackDamage", _OnDamageTaken);
            GameManagers.Events.UnregisterCallback("RageAbilityMiss", _OnRageAbilityMiss);
            GameManagers.Events.UnregisterCallback("PlayerUpgrade", _OnPlayerUpgrade);
            GameManagers.Events.UnregisterCallback("MultiKillScore", _MultiKill);
            GameManagers.Events.UnregisterCallback("AttackAttempt", _AttackAttempt);
            GameManagers.Events.UnregisterCallback("RageChanged", _RageChanged);
            GameManagers.Events.UnregisterCallback("ComboSuccess", _ComboSuccess);
            GameManagers.Events.UnregisterCallback("AttackHit", _OnAttackHit);
            GameManagers.Events.UnregisterCallback("ClassAbilityStart", _OnSpecialAbilityUse);
            GameManagers.Events.UnregisterCallback("RageAbilitySuccessCounter", _OnRageSuccess);
            GameManagers.Events.UnregisterCallback("TeamworkSuccess", _OnRageTeamwork);
            GameManagers.Events.UnregisterCallback("PlayerPerfectEvade", _OnPerfectEvade);
            GameManagers.Events.UnregisterCallback("ModifierDispeled", _OnModifierDispel);
            GameManagers.Events.UnregisterCallback("HealDelivered", _OnHealRecived);
            GameManagers.Events.UnregisterCallback("HealLost", _OnHealLost);
            GameManagers.Events.UnregisterCallback("LvlUp", _OnLevelUp);
            GameManagers.Events.UnregisterCallback("DeploEve", _OnDeployableEvent);
            GameManagers.Events.UnregisterCallback("MonsterKilled", _OnMonsterKilled);
        }

        /// <summary>
        /// AI Only!
        /// </summary>
        /// <param name="data"></param>
        private void _OnMonsterKilled(IEventData data)
        {
            // Like every handler here, this one starts with an as-cast and returns when the
            // payload is of another type, so mismatched data is ignored rather than throwing.
            Events.MonsterKillEventData msg = data as Events.MonsterKillEventData;
            if (msg == null)
                return;

            // Every kill adds to MonstersKilled. Elites and bosses also add to their own counter,
            // so one boss kill adds 1 to both MonstersKilled and BossesKilled, while Basic adds
            // nothing extra.
            this[msg.player].AddGameplayStat(SpecialActionStats.Create("MonstersKilled", 1));

            switch (msg.monsterDesignation)
            {
                case Events.MonsterKillEventData.MonsterDesignation.Elite:
                    this[msg.player].AddGameplayStat(SpecialActionStats.Create("ElitesKilled", 1));
                    break;
                case Events.MonsterKillEventData.MonsterDesignation.Boss:
                    this[msg.player].AddGameplayStat(SpecialActionStats.Create("BossesKilled", 1));
                    break;
                case Events.MonsterKillEventData.MonsterDesignation.Basic:
                default:
                    break;
            }
        }

        private void _OnDeployableEvent(IEventData data)
        {
            Events.DeployableEventData msg = data as Events.DeployableEventData;
            if (msg == null)
                return;

            // Only the deployItem action counts. The stat is keyed by the deployable's info id, so
            // each item type is tallied separately.
            if (msg.action == Events.DeployableEventData.Action.deployItem)
                this[msg.player].AddGameplayStat(ItemsUsageStats.Create("ItemsDiscovered", msg.deployable.info.id, 1));

        }

        private void _OnLevelUp(IEventData obj)
        {
            Events.LevelUpEventData msg = obj as Events.LevelUpEventData;
            if (msg == null)
                return;

            // The stat name comes from the level-up condition data. A missing condition or an
            // empty StatsName records nothing.
            LevelUpCondition levelUpCondition = GameManagers.LevelUp.GetLevelUpData(msg.levelUpConditionId);
            if (levelUpCondition == null)
                return;

            string name = levelUpCondition.StatsName;
            if (string.IsNullOrEmpty(name))
                return;
            this[msg.player].AddGameplayStat(SpecialActionStats.Create(name, 1));
        }

        private void _OnHealRecived(IEventData obj)
        {
            Events.HealEventData msg = obj as Events.HealEventData;
            if (msg == null)
                return;
            // Adds the healed amount rather than a count, so the total is the sum of all heals
            // delivered.
            this[msg.player].AddGameplayStat(SpecialCounterStats.Create("HealDelivered", msg.healAmmount));
        }

        private void _OnHealLost(IEventData obj)
        {
            Events.HealEventData msg = obj as Events.HealEventData;
            // Uses the same HealEventData payload as HealDelivered, summed under RegenLost.
            if (msg != null)
                this[msg.player].AddGameplayStat(SpecialCounterStats.Create("RegenLost", msg.healAmmount));
        }

        private void _OnModifierDispel(IEventData obj)
        {
            Events.DispelEventData msg = obj as Events.DispelEventData;
            // Adds the number of modifiers removed by this event, not 1.
            if (msg != null)
                this[msg.player].AddGameplayStat(SpecialActionStats.Create("ModifierDispel", msg.modifiersDispeled));
        }

        private void _OnPerfectEvade(IEventData obj)
        {
            Events.EventData msg = obj as Events.EventData;
            if (msg != null)
                this[msg.player].AddGameplayStat(SpecialActionStats.Create("PerfectEvade", 1));
        }

        private void _OnSpecialAbilityUse(IEventData data)
        {
            Events.AbillityEventData msg = data as Events.AbillityEventData;
            if (msg == null)
                return;
            this[msg.player].AddGameplayStat(SpecialActionStats.Create("AbilityActivation", 1));
        }

        // <summary>
        // Heroes only
        // </summary>
        /// <param name="data"></param>
        private void _OnRageSuccess(IEventData data)
        {
            Events.HeroRageEventData msg = data as Events.HeroRageEventData;
            if (msg == null)
                return;

            // Non-hero factions are ignored. Level 1 gives RageShield for melee or RageRope for
            // range, level 2 gives RageMightyBlow or RagePoison, and level 3 gives RageHeal or
            // RageBerserk. Any other class or level records nothing.
            if (msg.player.Faction == PlayerFaction.HERO)
            {
                IPlayerCharacter playerCharacter = GameManagers.Characters.GetPlayerCharacter(msg.player);
                if (playerCharacter == null)
                    return;

                switch (msg.level)
                {
                    case HeroRageLevel.Level1:
                        if ((playerCharacter.Parameters as HeroParameters).classType == HeroClassType.melee)
                            this[msg.player].AddGameplayStat(SpecialActionStats.Create("RageShield", 1));
                        else if ((playerCharacter.Parameters as HeroParameters).classType == HeroClassType.range)
                            this[msg.player].AddGameplayStat(SpecialActionStats.Create("RageRope", 1));
                        break;
                    case HeroRageLevel.Level2:
                        if ((playerCharacter.Parameters as HeroParameters).classType == HeroClassType.melee)
                            this[msg.player].AddGameplayStat(SpecialActionStats.Create("RageMightyBlow", 1));
                        else if ((playerCharacter.Parameters as HeroParameters).classType == HeroClassType.range)
                            this[msg.player].AddGameplayStat(SpecialActionStats.Create("RagePoison", 1));
                        break;
                    case HeroRageLevel.Level3:
                        if ((playerCharacter.Parameters as HeroParameters).classType == HeroClassType.melee)
                            this[msg.player].AddGameplayStat(SpecialActionStats.Create("RageHeal", 1));
                        else if ((playerCharacter.Parameters as HeroParameters).classType == HeroClassType.range)
                            this[msg.player].AddGameplayStat(SpecialActionStats.Create("RageBerserk", 1));
                        break;
                    default:
                        break;
                }
            }
        }
        private void _OnRageTeamwork(IEventData data)
        {
            Events.ComboSuccessData msg = data as Events.ComboSuccessData;
            if (msg == null)
                return;
            // Names are tested in the order Shield, Heal, Berserk, and only the first match
            // counts, so a name containing both Shield and Heal counts only as ShieldTeamwork. The
            // substring match is case-sensitive.
            if (msg.comboName.Contains("Shield"))
                this[msg.player].AddGameplayStat(SpecialActionStats.Create("ShieldTeamwork", 1));
            else if (msg.comboName.Contains("Heal"))
                this[msg.player].AddGameplayStat(SpecialActionStats.Create("HealTeamwork", 1));
            else if (msg.comboName.Contains("Berserk"))
                this[msg.player].AddGameplayStat(SpecialActionStats.Create("BerserkTeamwork", 1));
        }
        /// <summary>
        /// Only for heroes
        /// </summary>
        /// <param name="data"></param>
        private void _OnPlayerDeath(IEventData data)
        {
            Events.DeathEventData msg = data as Events.DeathEventData;
            if (msg == null)
                return;
            // A death without a player is dropped before any stat is written. A null killer is
            // allowed and only skips the killer-side stats.
            if (msg.player == null)
                return;

            // Deaths counts for every faction; everything in the block below applies only to
            // heroes.
            this[msg.player].AddGameplayStat(SpecialActionStats.Create("Deaths", 1));

            if (msg.player.Faction == PlayerFaction.HERO)
            {
                PlayerEntity targetPlayer = PlayerEntity.GetPlayerEntity(msg.player);
                // Records the rage points held at the moment of death as RageLost.
                this[msg.player].AddGameplayStat(SpecialCounterStats.Create("RageLost", targetPlayer.AvatarState.RagePoints));
                // AbilityLost is the distance between the remaining and maximum cooldown; for
                // example, 2 remaining out of 10 gives 8.
                this[msg.player].AddGameplayStat(SpecialCounterStats.Create("AbilityLost", Mathf.Abs(targetPlayer.AvatarState.CooldownRemaining - targetPlayer.AvatarState.maxCooldown)));
                // Both shutdown checks below need a killer. Ability shutdown fires when the
                // ability item is playing or the cooldown is exactly 0. Rage shutdown fires when
                // the gadget is playing or the avatar is raging. Both can fire for one death, and
                // a BOSS killer is credited with the same shutdown as the victim.
                HeroAvatar currentAvatar = (HeroAvatar)targetPlayer.AvatarState.avatar;
                
                // check if a hero is killed while in peak stage for ability and not on cooldown
                if (msg.killer != null)
                    if (currentAvatar.AbilityItem != null)
                        if ((currentAvatar.AbilityItem.IsPlaying() == true)
                            || (currentAvatar.AvatarState.CooldownRemaining == 0)
                            )
                        {
                            // if the killer is a monster, increment shutdown also
                            if (msg.killer.Faction == PlayerFaction.BOSS)
                                this[msg.killer].AddGameplayStat(SpecialActionStats.Create("AbilityShutdown", 1));

                            // increment ability shutdown for the player itself
                            this[msg.player].AddGameplayStat(SpecialActionStats.Create("AbilityShutdown", 1));
                        }
                // check if a hero is killed while rage
                if (msg.killer != null)
                    if (currentAvatar.SelectableGadget != null)
                        if ((currentAvatar.SelectableGadget.IsPlaying() == true)
                            || (currentAvatar.AvatarState.IsRaging)
                            )
                        {
                            // if the killer is a monster, increment shutdown also
                            if (msg.killer.Faction == PlayerFaction.BOSS)
                                this[msg.killer].AddGameplayStat(SpecialActionStats.Create("RageShutdown", 1));

                            // increment rage shutdown for the player itself
                            this[msg.player].AddGameplayStat(SpecialActionStats.Create("RageShutdown", 1));
                        }
            }

            //actions for player suffered by the killer
            if (msg.killer != null)
            {
                // Killer stats are written for a killer of any faction. RageKillCount is added on
                // top of KillCount when the killing damage type is RageAttack.
                this[msg.killer].AddGameplayStat(SpecialActionStats.Create("KillCount", 1));
                if (msg.damageType == DamageType.RageAttack)
                    this[msg.killer].AddGameplayStat(SpecialActionStats.Create("RageKillCount", 1));
            }
        }
        /// <summary>
        /// Only for heroes
        /// </summary>
        /// <param name="data"></param>
        private void _OnRageAbilityStart(IEventData data)
        {
            Events.EventData msg = data as Events.EventData;
            if (msg == null)
                return;

            this[msg.player].AddGameplayStat(SpecialActionStats.Create("RageActivation", 1));
        }
        private void _OnPlayerEvade(IEventData data)
        {
            Events.EventData msg = data as Events.EventData;
            if (msg != null)
                this[msg.player].AddGameplayStat(SpecialActionStats.Create("Evade", 1));
        }
        private void _OnRageAbilityMiss(IEventData data)
        {
            Events.EventData msg = data as Events.EventData;
            if (msg == null)
                return;

            this[msg.player].AddGameplayStat(SpecialActionStats.Create("RageFail", 1));
        }
        private void _OnPlayerUpgrade(IEventData data)
        {
            Events.EventData msg = data as Events.EventData;
            if (msg != null)
                this[msg.player].AddGameplayStat(GameplayStat.Create("Upgrade"));
        }
        private void _MultiKill(IEventData data)
        {
            Events.MultikillEventData msg = data as Events.MultikillEventData;
            if (msg != null)
                this[msg.player].AddGameplayStat(MultikillStats.Create("Multikill", new int[] { msg.killCount }));
        }

        /// <summary>
        /// Counts which DamageTypes the player has used.
        /// </summary>
        /// <param name="data"></param>
        private void _AttackAttempt(IEventData data)
        {
            Events.AttackEventData msg = data as Events.AttackEventData;
            if (msg == null)
                return;

            if (msg.player == null)
                return;

            // Boss attempts map Primary to RangedAttack and Secondary to MeleeAttack.
            // DamageDealtStat.Create takes three numbers by position: attempts add (1,0,0), hits
            // add (0,1,0) and damage adds (0,0,amount), so one stat name gathers all three from
            // different handlers.
            if (msg.player.Faction == PlayerFaction.BOSS)
            {
                switch (msg.type)
                {
                    case DamageType.PrimaryAttack:
                        this[msg.player].AddGameplayStat(DamageDealtStat.Create("RangedAttack", 1, 0, 0));
                        break;
                    case DamageType.SecondaryAttack:
                        this[msg.player].AddGameplayStat(DamageDealtStat.Create("MeleeAttack", 1, 0, 0));
                        break;
                    case DamageType.RageAttack:
                        this[msg.player].AddGameplayStat(DamageDealtStat.Create("RageAttack", 1, 0, 0));
                        break;
                    default:
                        break;
                }                
            }
            else if (msg.player.Faction == PlayerFaction.HERO)
            {
                // Hero attempts class Primary by the hero's classType from avatar parameters,
                // count Debuff as RageAttack and count CriticalAttack as CritAttack.
                // SecondaryAttack and other types record nothing for heroes.
                switch (msg.type)
                {
                    case DamageType.PrimaryAttack:
                        HeroParameters heroParams = GameManagers.Avatars.GetParameters(PlayerFaction.HERO, GameManagers.Characters.GetPlayerCharacter(msg.player).Description.avatarId) as HeroParameters;
                        if (heroParams != null)
                            if (heroParams.classType == HeroClassType.melee)
                                this[msg.player].AddGameplayStat(DamageDealtStat.Create("MeleeAttack", 1, 0, 0));
                            else if (heroParams.classType == HeroClassType.range)
                                this[msg.player].AddGameplayStat(DamageDealtStat.Create("RangedAttack", 1, 0, 0));
                        break;
                    case DamageType.RageAttack:
                        this[msg.player].AddGameplayStat(DamageDealtStat.Create("RageAttack", 1, 0, 0));
                        break;
                    case DamageType.Debuff:
                        this[msg.player].AddGameplayStat(DamageDealtStat.Create("RageAttack", 1, 0, 0));
                        break;
                    case DamageType.CriticalAttack:
                        this[msg.player].AddGameplayStat(DamageDealtStat.Create("CritAttack", 1, 0, 0));
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Counts how much rage a hero has gained, per hero class.
        /// </summary>
        /// <param name="data"></param>
        private void _RageChanged(IEventData data)
        {
            Events.RageEventData msg = data as Events.RageEventData;
            if (msg == null)
                return;

            // Rage gained is summed by the class carried in the event, not looked up from the
            // player's character. Other classes record nothing.
            switch (msg.heroClass)
            {
                case HeroClassType.range:
                    this[msg.player].AddGameplayStat(SpecialCounterStats.Create("RageGainedRanged", msg.amount));
                    break;
                case HeroClassType.melee:
                    this[msg.player].AddGameplayStat(SpecialCounterStats.Create("RageGainedMelee", msg.amount));
                    break;
                default:
                    break;
            }
        }
        private void _OnAttackHit(IEventData data)
        {
            Events.DamageEventData msg = data as Events.DamageEventData;
            if (msg == null)
                return;

            // Hits are credited to the trigger's owner, reached through OwnerAvatarState. A hit
            // counts only when the event names a player and the trigger has an owner state.
            if (msg.player != null)
                if (msg.trigger.OwnerAvatarState != null)
                {
                    // Boss owners use the same type-to-stat mapping as boss attempts, adding one
                    // hit each time.
                    if (msg.trigger.OwnerAvatarState.player.character.RoomPlayer.Faction == PlayerFaction.BOSS)
                    {
                        switch (msg.trigger.damageType)
                        {
                            case DamageType.PrimaryAttack:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("RangedAttack", 0, 1, 0));
                                break;
                            case DamageType.SecondaryAttack:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("MeleeAttack", 0, 1, 0));
                                break;
                            case DamageType.RageAttack:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("RageAttack", 0, 1, 0));
                                break;
                            default:
                                break;
                        }
                    }
                    else if (msg.trigger.OwnerAvatarState.player.character.RoomPlayer.Faction == PlayerFaction.HERO)
                    {
                        // Hero owners class both Primary and Secondary as melee or ranged. Debuff
                        // and CriticalAttack hits are credited to msg.player instead of the
                        // trigger's owner.
                        switch (msg.trigger.damageType)
                        {
                            case DamageType.PrimaryAttack:
                            case DamageType.SecondaryAttack:
                                HeroParameters heroParams = GameManagers.Avatars.GetParameters(PlayerFaction.HERO, GameManagers.Characters.GetPlayerCharacter(msg.trigger.OwnerAvatarState.player.character.RoomPlayer).Description.avatarId) as HeroParameters;
                                if (heroParams != null)
                                    if (heroParams.classType == HeroClassType.melee)
                                        this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("MeleeAttack", 0, 1, 0));
                                    else if (heroParams.classType == HeroClassType.range)
                                        this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("RangedAttack", 0, 1, 0));
                                break;
                            case DamageType.RageAttack:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("RageAttack", 0, 1, 0));
                                break;
                            case DamageType.Debuff:
                                this[msg.player].AddGameplayStat(DamageDealtStat.Create("RageAttack", 0, 1, 0));
                                break;
                            case DamageType.CriticalAttack:
                                this[msg.player].AddGameplayStat(DamageDealtStat.Create("CritAttack", 0, 1, 0));
                                break;
                            default:
                                break;
                        }
                    }
                }
        }
        private void _OnDamageTaken(IEventData data)
        {
            Events.DamageEventData msg = data as Events.DamageEventData;
            if (msg == null)
                return;

            // Damage is recorded twice: once on msg.player by source category, and once on the
            // trigger's owner by attack type.
            if (msg.player != null)
            {
                // victim
                if (msg.receiver != null)
                    if (msg.player != null)
                    {
                        // Requires a receiver. Attack, critical and debuff types add to
                        // DirectDamageTaken, Minion adds to MinionDamageTaken and Environment adds
                        // to HazardsDamageTaken, each as one hit plus the damage amount. Other
                        // types record nothing on this side.
                        if ((msg.trigger.damageType == DamageType.PrimaryAttack) 
                            || (msg.trigger.damageType == DamageType.SecondaryAttack) 
                            || (msg.trigger.damageType == DamageType.RageAttack)
                            || (msg.trigger.damageType == DamageType.CriticalAttack)
                            || (msg.trigger.damageType == DamageType.Debuff)
                            )
                        {
                            this[msg.player].AddGameplayStat(DamageTakenStat.Create("DirectDamageTaken", 1, msg.damage));
                        }
                        else if (msg.trigger.damageType == DamageType.Minion)
                        {
                            this[msg.player].AddGameplayStat(DamageTakenStat.Create("MinionDamageTaken", 1, msg.damage));
                        }
                        else if (msg.trigger.damageType == DamageType.Environment)
                        {
                            this[msg.player].AddGameplayStat(DamageTakenStat.Create("HazardsDamageTaken", 1, msg.damage));
                        }
                    }

                // attacker
                if (msg.trigger.OwnerAvatarState != null)
                {
                    // Boss owners use the same type-to-stat mapping as attempts and hits, adding
                    // the damage amount.
                    if (msg.trigger.OwnerAvatarState.player.character.RoomPlayer.Faction == PlayerFaction.BOSS)
                    {
                        switch (msg.trigger.damageType)
                        {
                            case DamageType.PrimaryAttack:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("RangedAttack", 0, 0, msg.damage));
                                break;
                            case DamageType.SecondaryAttack:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("MeleeAttack", 0, 0, msg.damage));
                                break;
                            case DamageType.RageAttack:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("RageAttack", 0, 0, msg.damage));
                                break;
                            default:
                                break;
                        }

                    }
                    else if (msg.trigger.OwnerAvatarState.player.character.RoomPlayer.Faction == PlayerFaction.HERO)
                    {
                        // Hero owners class Primary by hero class and count Debuff as RageAttack.
                        // Any other type, including SecondaryAttack, Minion and Environment, lands
                        // in IndirectDamage with one attempt, one hit and the damage; for example,
                        // 40 minion damage owned by a hero adds (1,1,40).
                        switch (msg.trigger.damageType)
                        {
                            case DamageType.PrimaryAttack:
                                HeroParameters heroParams = GameManagers.Avatars.GetParameters(PlayerFaction.HERO, GameManagers.Characters.GetPlayerCharacter(msg.trigger.OwnerAvatarState.player.character.RoomPlayer).Description.avatarId) as HeroParameters;
                                if (heroParams != null)
                                    if (heroParams.classType == HeroClassType.melee)
                                        this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("MeleeAttack", 0, 0, msg.damage));
                                    else if (heroParams.classType == HeroClassType.range)
                                        this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("RangedAttack", 0, 0, msg.damage));
                                break;
                            case DamageType.RageAttack:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("RageAttack", 0, 0, msg.damage));
                                break;
                            case DamageType.Debuff:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("RageAttack", 0, 0, msg.damage));
                                break;
                            case DamageType.CriticalAttack:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("CritAttack", 0, 0, msg.damage));
                                break;
                            default:
                                this[msg.trigger.OwnerAvatarState.player.character.RoomPlayer].AddGameplayStat(DamageDealtStat.Create("IndirectDamage", 1, 1, msg.damage));
                                break;
                        }
                    }
                }
            }
        }

        private void _ComboSuccess(IEventData data)
        {
            Events.ComboSuccessData msg = data as Events.ComboSuccessData;
            if (msg == null)
                return;

            // Tested in the order Slow, Sick, Gank, and only the first match counts. The
            // case-sensitive substring decides between RopeCombo, PoisonCombo and BlowCombo, and
            // any other name records nothing.
            if (msg.comboName.Contains("Slow"))
                this[msg.player].AddGameplayStat(SpecialActionStats.Create("RopeCombo", 1));
            else if (msg.comboName.Contains("Sick"))
                this[msg.player].AddGameplayStat(SpecialActionStats.Create("PoisonCombo", 1));
            else if (msg.comboName.Contains("Gank"))
                this[msg.player].AddGameplayStat(SpecialActionStats.Create("BlowCombo", 1));
        }

        #endregion Events
    }
}
