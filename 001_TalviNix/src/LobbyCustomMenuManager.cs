/*
 * Runs the host's lobby for a custom match. On start it builds or recovers one setup container per
 * lobby slot and finds the per-slot "OnlyForBots" and "BlockedSlot" flags among the custom
 * parameters. It then shows the custom game menu, the lobby or the awards menu. When the custom
 * menu closes, PostSetup moves the match to SETUP and starts _CustomAutobotsRoutine. That routine
 * turns each slot's chosen option into slot flags, syncs the parameters, removes seated players
 * and adds the configured bots one by one. After it, two looping coroutines keep filling empty
 * hero and boss slots with random bots while the match is in SETUP or VOTE.
 */
using Rewired;
using TalviNix.CustomParameters;
using TalviNix.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TalviNix
{
    public class LobbyCustomMenuManager : LobbyMenuManager
    {
        [Header("References")]
        public LobbyMenu lobbyMenu;
        public LobbyLocksManager locksManager;

        //Resounces Cached:
        private bool _customModeFirstStart = false;
        /// <summary>
        /// Bot lineup built by _CustomAutobotsRoutine; an entry with a null characterDescription
        /// means a random bot of that faction. The list is cleared at the start and at the end of
        /// each rollout.
        /// </summary>
        private List<PlayableCharacterDescription> _requiredBots;
        /// <summary>
        /// Keyed by slot index in lobbyMenu.playerSlots. The loops index it as _lobbySlotSetups[i]
        /// for i from Count-1 down to 0, so keys must run from 0 without gaps.
        /// </summary>
        private Dictionary<int, CustomLobbySlotSetup> _lobbySlotSetups;
        /// <summary>
        /// The boss slot's "OnlyForBots" flag, written by _SetRoomSlotStatus when slotId is 0.
        /// </summary>
        private SerialisedModifiableBool _slotBotFlag_Boss;
        /// <summary>
        /// Keyed by j+1, where j is the slot's position among hero slots only. For slots [BOSS,
        /// HERO, HERO], the tags are "RSlot_1" and "RSlot_2", and the keys are 1 and 2. The keys
        /// match playerSlots indices only while the boss holds slot 0, which _SetRoomSlotStatus
        /// relies on.
        /// </summary>
        private Dictionary<int, SerialisedModifiableBool> _slotBotFlags_Vikings;
        private SerialisedModifiableBool _slotLocked_Boss;
        private Dictionary<int, SerialisedModifiableBool> _slotLocked_Vikings;

        /// <summary>
        /// Set by StartAutobotsRoutine and cleared partway through _CustomAutobotsRoutine or by
        /// Update; while it is true, a new rollout request is ignored.
        /// </summary>
        private bool _autoboting = false;
        private Coroutine _vikingAutobotsRoutine;
        private Coroutine _bossAutobotRoutine;

        /// <summary>
        /// Order matters: events are hooked first, all menus are hidden, the host-only setup runs,
        /// locks are refreshed, menus are hidden again, and exactly one menu is shown last.
        /// </summary>
        protected override void Start()
        {
            GameManagers.Room.OnPlayerJoin += Room_OnPlayerJoin;
            GameManagers.Room.OnPlayerLeave += Room_OnPlayerLeave;
            GameManagers.Match.OnStateChanged += Match_OnStateChanged;

            if (Menu<LobbyMenu>.Instance != null)
                Menu<LobbyMenu>.Instance.UpdateCameraFov();

            // Every Menu in the scene is deactivated so that nothing from a previous state stays
            // visible.
            foreach (var m in FindObjectsOfType<Menu>())
            {
                m.OnDeactivate();
                m.gameObject.SetActive(false);
            }

            if (GameManagers.Match.IsMaster())
            {
                // When the parameters are not ready yet, this is a first custom start: slot
                // containers are created and registered before SeekParameters runs, and the custom
                // menu is shown later. Otherwise the two fill-in bot loops are restarted.
                if (!GameManagers.CustomParams.ParamsReady)
                {
                    GenerateCustomSlotSetup();

                    GameManagers.CustomParams.SeekParameters();

                    _customModeFirstStart = true;
                }
                else
                {
                    // The StartCoroutine line runs whether or not an old routine existed. The if
                    // only stops a previous instance, so at most one of each loop runs.
                    if (_vikingAutobotsRoutine != null)
                        StopCoroutine(_vikingAutobotsRoutine);
                        _vikingAutobotsRoutine = StartCoroutine(_VikingAutobotsRoutine());

                    if (_bossAutobotRoutine != null)
                        StopCoroutine(_bossAutobotRoutine);
                        _bossAutobotRoutine = StartCoroutine(_BossAutobotRoutine());
                }

                // Runs in both branches. On a first start _lobbySlotSetups is already filled by
                // GenerateCustomSlotSetup, so only the bot and lock flags are resolved here.
                RecheckCustomParameters();
            }

            locksManager.UpdateLocks();

            // Menus are deactivated a second time after the host setup and lock refresh, so the
            // single Show call below decides what is visible.
            foreach (var m in FindObjectsOfType<Menu>())
            {
                m.OnDeactivate();
                m.gameObject.SetActive(false);
            }

            // Only the host's first start sets _customModeFirstStart. PostSetup is attached to the
            // custom menu's close event to continue the setup from there.
            if (_customModeFirstStart)
            {
                CustomGameMenu.Show();
                Menu<CustomGameMenu>.Instance.OnMenuClose += PostSetup;
            }
            else if (GameManagers.Match.Mode.Result == MatchMode.MatchResult.NONE)
                SimpleMenu<LobbyMenu>.Show();
            else
                SimpleMenu<AwardsMenu>.Show();

        }

        /// <summary>
        /// Lock visuals are refreshed whenever someone joins, because seats may now be taken.
        /// </summary>
        void Room_OnPlayerJoin(PlayerDescription desc, IGameRoomPlayer player)
        {
            locksManager.UpdateLocks();
        }

        void Room_OnPlayerLeave(IGameRoomPlayer player)
        {
        }

        /// <summary>
        /// When either the match or the room manager is gone, all three bot coroutines are stopped
        /// and _autoboting is cleared. This happens only when _autobotsRoutine is set.
        /// </summary>
        protected override void Update()
        {
            if (GameManagers.Match != null && GameManagers.Room != null)
            {

            }
            else
            {
                if (_autobotsRoutine != null)
                {
                    if (_autobotsRoutine != null)
                        StopCoroutine(_autobotsRoutine);

                    if (_vikingAutobotsRoutine != null)
                        StopCoroutine(_vikingAutobotsRoutine);

                    if (_bossAutobotRoutine != null)
                        StopCoroutine(_bossAutobotRoutine);

                    _autoboting = false;
                }
            }
        }

        /// <summary>
        /// The handlers are unhooked only when both managers still exist.
        /// </summary>
        protected override void OnDestroy()
        {
            if (GameManagers.Room != null && GameManagers.Match != null)
            {
                GameManagers.Room.OnPlayerJoin -= Room_OnPlayerJoin;
                GameManagers.Room.OnPlayerLeave -= Room_OnPlayerLeave;
                GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
            }
        }

        /// <summary>
        /// Scans from the highest key down and returns the first boss setup's shallow copy. It
        /// falls back to the live container when no copy exists, since GetShallowCopy returns null
        /// before CreateShallowCopy or after DestroyShallowCopy. It returns null when no slot is a
        /// boss slot.
        /// </summary>
        public CustomLobbySlotSetup GetBossSlotOption()
        {
            for (int i = _lobbySlotSetups.Count - 1; i >= 0; --i)
            {
                if (_lobbySlotSetups[i].PlayerFaction == PlayerFaction.BOSS)
                    return _lobbySlotSetups[i].GetShallowCopy() as CustomLobbySlotSetup ?? _lobbySlotSetups[i];
            }

            return null;
        }

        /// <summary>
        /// Matches both the hero faction and SlotIdx. It returns the live container, not a copy, or
        /// null when nothing matches.
        /// </summary>
        public CustomLobbySlotSetup GetHeroSlotOptions(int idx)
        {
            for (int i = _lobbySlotSetups.Count - 1; i >= 0; --i)
            {
                if (_lobbySlotSetups[i].PlayerFaction == PlayerFaction.HERO && _lobbySlotSetups[i].SlotIdx == idx)
                    return _lobbySlotSetups[i] ?? _lobbySlotSetups[i];
            }

            return null;
        }

        private void RecheckCustomParameters()
        {
            // Rebuilds the slot map from parameters already registered. Each slot i gets the tag
            // "CusLoSlot_i", and parameters are scanned from the end. The first parameter whose
            // HostNameTag equals a tag fills that key; for example, "CusLoSlot_1" fills key 1 with
            // its WorkContainer. The scan stops once every slot is found.
            if (_lobbySlotSetups == null)
            {
                _lobbySlotSetups = new Dictionary<int, CustomLobbySlotSetup>();
                List<string> hostnameTags = new List<string>();
                int execSlotsLeft = lobbyMenu.playerSlots.Length;

                for (int i = 0; i < lobbyMenu.playerSlots.Length; ++i)
                {
                    hostnameTags.Add(string.Format("{0}{1}", CustomLobbySlotSetup.s_prefix, i.ToString()));
                }

                int tagsCount = hostnameTags.Count;

                for (int i = GameManagers.CustomParams.SerialisedModifiables.Count - 1; i >= 0; --i)
                {
                    if (execSlotsLeft <= 0)
                        break;

                    for (int j = 0; j < tagsCount; ++j)
                    {
                        if (hostnameTags[j].Equals(GameManagers.CustomParams.SerialisedModifiables[i].HostNameTag) && !_lobbySlotSetups.ContainsKey(j))
                        {
                            --execSlotsLeft;
                            // The cast throws InvalidCastException if the matched WorkContainer is
                            // not a CustomLobbySlotSetup.
                            _lobbySlotSetups.Add(j, (LobbyCustomMenuManager.CustomLobbySlotSetup)GameManagers.CustomParams.SerialisedModifiables[i].WorkContainer);
                            break;
                        }
                    }
                }
            }

            if (_slotBotFlags_Vikings == null)
            {
                _slotBotFlags_Vikings = new Dictionary<int, SerialisedModifiableBool>();
            }

            if (_slotLocked_Vikings == null)
            {
                _slotLocked_Vikings = new Dictionary<int, SerialisedModifiableBool>();
            }

            // Resolves the flag parameters when either dictionary is still empty. Hero slots get
            // "RSlot_i" tags in slot order, and the boss slot gets a single tag. If no boss slot
            // exists, bossHostnameTag stays empty.
            if (_slotBotFlags_Vikings.Count == 0 || _slotLocked_Vikings.Count == 0)
            {
                List<string> hostnameTags = new List<string>();
                string bossHostnameTag = "";
                int viksMaxCount = lobbyMenu.playerSlots.Length;
                int bossMaxCount = lobbyMenu.playerSlots.Length;

                for (int i = 0; i < lobbyMenu.playerSlots.Length; ++i)
                {
                    if (lobbyMenu.playerSlots[i].PlayerFaction == PlayerFaction.HERO)
                    {
                        hostnameTags.Add(string.Format("{0}{1}", "RSlot_", i.ToString()));
                    }
                    else if (lobbyMenu.playerSlots[i].PlayerFaction == PlayerFaction.BOSS)
                    {
                        bossHostnameTag = string.Format("{0}{1}", "RSlot_", i.ToString());
                    }
                }

                int tagsCount = hostnameTags.Count;

                // Each parameter is first checked against the hero tags and then against the boss
                // tag. The loop ends early once both counters reach zero. A second parameter with
                // the same hero tag and field name would make Dictionary.Add throw
                // ArgumentException.
                for (int i = GameManagers.CustomParams.SerialisedModifiables.Count - 1; i >= 0; --i)
                {
                    if (viksMaxCount == 0 && bossMaxCount == 0)
                        break;

                    for (int j = tagsCount - 1; j >= 0; --j)
                    {
                        if (hostnameTags[j].Equals(GameManagers.CustomParams.SerialisedModifiables[i].HostNameTag))
                        {
                            if ((viksMaxCount > 0) && GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("OnlyForBots"))
                            {
                                _slotBotFlags_Vikings.Add(j + 1, (SerialisedModifiableBool)GameManagers.CustomParams.SerialisedModifiables[i]);
                                break;
                            }
                            else if ((bossMaxCount > 0) && GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("BlockedSlot"))
                            {
                                --bossMaxCount;
                                _slotLocked_Vikings.Add(j + 1, (SerialisedModifiableBool)GameManagers.CustomParams.SerialisedModifiables[i]);
                                break;
                            }
                        }
                    }

                    // The continue moves on to the next parameter, so each parameter fills at most
                    // one boss field.
                    if (bossHostnameTag.Equals(GameManagers.CustomParams.SerialisedModifiables[i].HostNameTag))
                    {
                        if (viksMaxCount > 0 && GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("OnlyForBots"))
                        {
                            --viksMaxCount;
                            _slotBotFlag_Boss = (SerialisedModifiableBool)GameManagers.CustomParams.SerialisedModifiables[i];
                            continue;
                        }
                        else if (bossMaxCount > 0 && GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("BlockedSlot"))
                        {
                            --bossMaxCount;
                            _slotLocked_Boss = (SerialisedModifiableBool)GameManagers.CustomParams.SerialisedModifiables[i];
                            continue;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Creates one container per lobby slot, keyed by slot index, and registers each with the
        /// custom parameters manager. Add throws if a key already exists, so this runs only on the
        /// first custom start.
        /// </summary>
        private void GenerateCustomSlotSetup()
        {
            if (_lobbySlotSetups == null)
                _lobbySlotSetups = new Dictionary<int, CustomLobbySlotSetup>();

            for (int i = 0; i < lobbyMenu.playerSlots.Length; ++i)
            {
                CustomLobbySlotSetup container = new CustomLobbySlotSetup(i, lobbyMenu.playerSlots[i].PlayerFaction);
                GameManagers.CustomParams.AddContainer(container);
                _lobbySlotSetups.Add(i, container);
            }
        }

        /// <summary>
        /// Unhooks itself so it runs once per close. It then shows the lobby, sets the match to
        /// SETUP and starts the bot rollout.
        /// </summary>
        private void PostSetup()
        {
            Menu<CustomGameMenu>.Instance.OnMenuClose -= PostSetup;

            SimpleMenu<LobbyMenu>.Show();

            GameManagers.Match.SetState(MatchManager.State.SETUP);

            StartAutobotsRoutine();
        }

        /// <summary>
        /// Works as a one-at-a-time guard: a call made while _autoboting is true returns without
        /// doing anything.
        /// </summary>
        private void StartAutobotsRoutine()
        {
            if (!_autoboting)
                _autoboting = true;
            else
                return;

            // Stops all running bot routines, including the fill-in loops, so that no random bots
            // join while the new lineup is written.
            if (_autobotsRoutine != null)
                StopCoroutine(_autobotsRoutine);

            if (_vikingAutobotsRoutine != null)
                StopCoroutine(_vikingAutobotsRoutine);

            if (_bossAutobotRoutine != null)
                StopCoroutine(_bossAutobotRoutine);

            _autobotsRoutine = StartCoroutine(_CustomAutobotsRoutine());
        }

        /// <summary>
        /// Public way to rerun the lineup; it is subject to the same _autoboting guard.
        /// </summary>
        public void RefreshLobbyLayout()
        {
            StartAutobotsRoutine();
        }

        /// <summary>
        /// Waits one frame, then maps each slot's MenuOption. Value 0 asks for a random bot of that
        /// slot's faction. Value -1 on a hero slot counts a slot to leave empty. On the boss slot,
        /// any value other than 0 becomes a boss bot with that avatarId. On a hero slot, any other
        /// value becomes a bot whose gadget is rageItems[MenuOptionExtra]; for example, value 2
        /// with extra 1 gives avatarId 2 and that hero's rageItems[1].
        /// </summary>
        IEnumerator _CustomAutobotsRoutine()
        {
            yield return null;

            if (_requiredBots == null)
                _requiredBots = new List<PlayableCharacterDescription>();

            _requiredBots.Clear();

            // Set only by a nonzero boss option. A boss slot set to 0 still gets a random bot, but
            // its room slot is marked ANYONE.
            bool bossIsBot = false;

            int leftVikings = 0;
            int leftSlots = 0;

            for (int i = _lobbySlotSetups.Count - 1; i >= 0; --i)
            {
                if (_lobbySlotSetups[i].MenuOption.Value == 0) // If none, then bot
                {
                    _requiredBots.Add(new PlayableCharacterDescription { characterDescription = null, faction = _lobbySlotSetups[i].PlayerFaction });
                }
                else if (_lobbySlotSetups[i].MenuOption.Value == -1 && _lobbySlotSetups[i].PlayerFaction != PlayerFaction.BOSS) // If -1 and Viking, then slot must be locked
                {
                    ++leftSlots;
                }
                else if (_lobbySlotSetups[i].PlayerFaction == PlayerFaction.BOSS) // If Boss, then anything
                {
                    bossIsBot = true;

                    _requiredBots.Add(new PlayableCharacterDescription { characterDescription = new CharacterDescription { avatarId = _lobbySlotSetups[i].MenuOption.Value }, faction = _lobbySlotSetups[i].PlayerFaction });
                }
                else if (_lobbySlotSetups[i].PlayerFaction == PlayerFaction.HERO) // if Viking, then anything
                {
                    ++leftVikings;

                    HeroParameters hCast = (HeroParameters)MatchMode.Parameters.GetPlayerParameters(PlayerFaction.HERO, _lobbySlotSetups[i].MenuOption.Value);

                    _requiredBots.Add(new PlayableCharacterDescription { characterDescription = new CharacterDescription { avatarId = _lobbySlotSetups[i].MenuOption.Value, gadgetId = hCast.rageItems[_lobbySlotSetups[i].MenuOptionExtra.Value] }, faction = _lobbySlotSetups[i].PlayerFaction });
                }

            }
            // Now go for SlotSetups and lock out appropirate slots on server

            for (int i = _lobbySlotSetups.Count - 1; i >= 0; --i)
            {
                // Statuses go by counts, not by which slot chose what. Take hero keys 1–4 with
                // options -1, 3, 0 and 5: leftSlots is 1 and leftVikings is 2. From the top down,
                // key 4 becomes EMPTY, keys 3 and 2 become AI, and key 1 becomes ANYONE.
                if (_lobbySlotSetups[i].PlayerFaction == PlayerFaction.BOSS) // if Boss, then slot can be open or lock vikings
                {
                    _SetRoomSlotStatus(_lobbySlotSetups[i].SlotIdx, bossIsBot ? SlotCustomLineupType.AI : SlotCustomLineupType.ANYONE);
                }
                else if (_lobbySlotSetups[i].PlayerFaction == PlayerFaction.HERO) // if Viking, then slot can be empty, be locked out or have a bot
                {
                    if (leftSlots > 0)
                    {
                        --leftSlots;
                        _SetRoomSlotStatus(_lobbySlotSetups[i].SlotIdx, SlotCustomLineupType.EMPTY);
                    }
                    else if (leftVikings > 0)
                    {
                        --leftVikings;
                        _SetRoomSlotStatus(_lobbySlotSetups[i].SlotIdx, SlotCustomLineupType.AI);
                    }
                    else
                    {
                        _SetRoomSlotStatus(_lobbySlotSetups[i].SlotIdx, SlotCustomLineupType.ANYONE);
                    }
                }
            }

            // Syncs only after every slot flag has been written, so one sync carries the whole
            // lineup.
            GameManagers.CustomParams.SyncParameters();

            // kick everyone
            foreach (LobbyPlayerSlot slot in lobbyMenu.playerSlots)
            {
                // Every occupied lobby slot has its player removed before any bots are added.
                if (slot.Player != null)
                    GameManagers.Room.PlayerLeave(slot.Player);
            }

            // _autoboting is cleared only after this delay, so a new rollout can start during the
            // bot-adding phase below.
            yield return new WaitForSeconds(botRolloutDelay);

            _autoboting = false;

            // Two passes run from the end of the list: first the bots with a chosen character,
            // then the random ones. Each add is followed by botRolloutDelay.
            if (_requiredBots.Count > 0)
            {
                for (int i = _requiredBots.Count - 1; i >= 0; --i)
                {
                    PlayableCharacterDescription playerDesc = _requiredBots[i];
                    if (playerDesc != null && playerDesc.characterDescription != null)
                    {
                        switch (playerDesc.faction)
                        {
                            case PlayerFaction.BOSS: GameManagers.Room.AddBotPlayer(playerDesc, MatchMode.Parameters.bossAiLevel); break;
                            case PlayerFaction.HERO: GameManagers.Room.AddBotPlayer(playerDesc, MatchMode.Parameters.heroAiLevel); break;
                        }

                        // wait for server PlayerInfo command to come back
                        yield return new WaitForSeconds(botRolloutDelay);
                    }
                }
            }

            if (_requiredBots.Count > 0)
            {
                for (int i = _requiredBots.Count - 1; i >= 0; --i)
                {
                    PlayableCharacterDescription playerDesc = _requiredBots[i];
                    if (playerDesc.characterDescription == null)
                    {
                        switch (playerDesc.faction)
                        {
                            case PlayerFaction.BOSS: GameManagers.Room.AddBotPlayer(PlayerFaction.BOSS, MatchMode.Parameters.bossAiLevel); break;
                            case PlayerFaction.HERO: GameManagers.Room.AddBotPlayer(PlayerFaction.HERO, MatchMode.Parameters.heroAiLevel); break;
                        }

                        // wait for server PlayerInfo command to come back
                        yield return new WaitForSeconds(botRolloutDelay);

                        // Stops the rollout if the room disappeared during the wait.
                        if (GameManagers.Room == null)
                            yield break;
                    }
                }
            }

            // Once the lineup is in place, the fill-in loops restart and the list is emptied.
            if (_vikingAutobotsRoutine != null)
                StopCoroutine(_vikingAutobotsRoutine);

            _vikingAutobotsRoutine = StartCoroutine(_VikingAutobotsRoutine());

            if (_bossAutobotRoutine != null)
                StopCoroutine(_bossAutobotRoutine);

            _bossAutobotRoutine = StartCoroutine(_BossAutobotRoutine());

            _requiredBots.Clear();
        }

        /// <summary>
        /// openVikingSlots counts hero slots not marked onlyForBots and is read once; the loop body
        /// never changes it. The loop therefore ends only through the state check or StopCoroutine.
        /// Each pass waits for an empty hero slot, waits botRolloutDelay and adds one random hero
        /// bot.
        /// </summary>
        IEnumerator _VikingAutobotsRoutine()
        {
            yield return null;

            int openVikingSlots = GameManagers.Room.GetSlotsCount(s => !s.onlyForBots && s.Slot.Faction == PlayerFaction.HERO);

            while (openVikingSlots > 0)
            {
                yield return new WaitUntil(() => GameManagers.Room != null && GameManagers.Room.GetSlotsCount(s => s.player == null && s.Slot.Faction == PlayerFaction.HERO) > 0);
                yield return new WaitForSeconds(botRolloutDelay);

                MatchManager.State state = GameManagers.Match.GetState();
                if (state != MatchManager.State.SETUP && state != MatchManager.State.VOTE)
                    yield break;

                AddRandomHeroBot();
            }
        }

        /// <summary>
        /// Works like the hero loop for the boss faction. It adds one random boss bot each time a
        /// boss slot is empty, while the match stays in SETUP or VOTE.
        /// </summary>
        IEnumerator _BossAutobotRoutine()
        {
            yield return null;

            int openBossSlots = GameManagers.Room.GetSlotsCount(s => !s.onlyForBots && s.Slot.Faction == PlayerFaction.BOSS);

            while (openBossSlots > 0)
            {
                yield return new WaitUntil(() => GameManagers.Room != null && GameManagers.Room.GetSlotsCount(s => s.player == null && s.Slot.Faction == PlayerFaction.BOSS) > 0);
                yield return new WaitForSeconds(botRolloutDelay);

                MatchManager.State state = GameManagers.Match.GetState();
                if (state != MatchManager.State.SETUP && state != MatchManager.State.VOTE)
                    yield break;

                AddRandomBossBot();
            }
        }

        /// <summary>
        /// slotId 0 is always treated as the boss slot. The boss slot is never locked: ANYONE
        /// clears its bot flag, and any other type sets it. For a hero slot, EMPTY sets both flags,
        /// ANYONE clears both, and AI sets only the bot flag. A hero slotId missing from the
        /// dictionaries throws KeyNotFoundException.
        /// </summary>
        private void _SetRoomSlotStatus(int slotId, SlotCustomLineupType lineupType)
        {
            if (slotId == 0)
            {
                if (lineupType == SlotCustomLineupType.ANYONE)
                {
                    _slotLocked_Boss.Value = false;
                    _slotBotFlag_Boss.Value = false;
                }
                else
                {
                    _slotLocked_Boss.Value = false;
                    _slotBotFlag_Boss.Value = true;
                }

                return;
            }
            else
            {
                SerialisedModifiableBool _isSlotLocked = _slotLocked_Vikings[slotId];
                SerialisedModifiableBool _isSlotBot = _slotBotFlags_Vikings[slotId];

                if (lineupType == SlotCustomLineupType.EMPTY)
                {
                    _isSlotLocked.Value = true;
                    _isSlotBot.Value = true;
                }
                else if (lineupType == SlotCustomLineupType.ANYONE)
                {
                    _isSlotLocked.Value = false;
                    _isSlotBot.Value = false;
                }
                else
                {
                    _isSlotLocked.Value = false;
                    _isSlotBot.Value = true;
                }
            }
        }

        // Nested classes

        public class CustomLobbySlotSetup
            : IModifiableContainer
        {
            /// <summary>
            /// Prefix for ContainerName; RecheckCustomParameters matches parameter host tags
            /// against it.
            /// </summary>
            public const string s_prefix = "CusLoSlot_";

            private int _slotIdx;
            private int _slotFaction;

            /// <summary>
            /// Its field tag "CusSlotOp" is the tag MenuOption looks up.
            /// </summary>
            [IntModifiableParam("CusSlotOp", -10, 99, 1)]
            public int customMenuOption;

            [IntModifiableParam("CusSlotOpEx", -10, 99, 1)]
            public int customMenuOptionExtra;

            private PlayerFaction _faction;

            private string _returnName = null;

            private bool _isCopy;
            private CustomLobbySlotSetup _safeCopy;

            private ISerialisedModifiableParam _menuOpPar;
            private ISerialisedModifiableParam _menuOpParExtra;

            /// <summary>
            /// Built once and cached; slot 3 gives "CusLoSlot_3".
            /// </summary>
            public string ContainerName
            {
                get
                {
                    if (_returnName == null)
                    {
                        _returnName = string.Format("{0}{1}", s_prefix, _slotIdx.ToString());
                    }
                    
                    return _returnName;
                }
            }

            public bool IsCopy { get { return _isCopy; } }

            public PlayerFaction PlayerFaction
            {
                get { return _faction; }
            }

            public int SlotIdx
            {
                get { return _slotIdx; }
            }

            public CustomLobbySlotSetup(int slotIdx, PlayerFaction faction)
            {
                _slotIdx = slotIdx;
                _faction = faction;
            }

            /// <summary>
            /// MemberwiseClone copies every field, so the copy shares the cached parameter
            /// references. The copy ends with IsCopy true and points to itself, while the original
            /// keeps IsCopy false.
            /// </summary>
            public void CreateShallowCopy()
            {
                _safeCopy = MemberwiseClone() as CustomLobbySlotSetup;
                _isCopy = false;
                _safeCopy._isCopy = false;
                _safeCopy._isCopy = true;
                _safeCopy._safeCopy = _safeCopy;
            }

            public void DestroyShallowCopy()
            {
                _safeCopy = null;
            }

            public IModifiableContainer GetShallowCopy()
            {
                return _safeCopy;
            }

            /// <summary>
            /// Searches the registered parameters from the end for this container's host tag with
            /// field "CusSlotOp", then caches the match. If nothing matches, the cache stays null
            /// and the search repeats on the next read.
            /// </summary>
            public SerialisedModifiableInt MenuOption
            {
                get
                {
                    if (_menuOpPar == null)
                    {
                        for (int i = GameManagers.CustomParams.SerialisedModifiables.Count - 1; i >= 0; --i)
                        {
                            if (GameManagers.CustomParams.SerialisedModifiables[i].HostNameTag.Equals(ContainerName) && GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("CusSlotOp"))
                            {
                                _menuOpPar = GameManagers.CustomParams.SerialisedModifiables[i];
                                break;
                            }
                        }
                    }

                    return (SerialisedModifiableInt)_menuOpPar;
                }
            }

            /// <summary>
            /// Same lookup for "CusSlotOpEx"; _CustomAutobotsRoutine uses its value as the index
            /// into a hero's rageItems.
            /// </summary>
            public SerialisedModifiableInt MenuOptionExtra
            {
                get
                {
                    if (_menuOpParExtra == null)
                    {
                        for (int i = GameManagers.CustomParams.SerialisedModifiables.Count - 1; i >= 0; --i)
                        {
                            if (GameManagers.CustomParams.SerialisedModifiables[i].HostNameTag.Equals(ContainerName) && GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("CusSlotOpEx"))
                            {
                                _menuOpParExtra = GameManagers.CustomParams.SerialisedModifiables[i];
                                break;
                            }
                        }
                    }

                    return (SerialisedModifiableInt)_menuOpParExtra;
                }
            }
        }
    }
}
