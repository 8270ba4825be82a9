/*
 * Makes a mimic take a free room slot during match setup and, after a finished match, sometimes
 * leave so it can rejoin on the other faction. Initialise hooks the action to room join and leave
 * events, the mimic update tick and match state changes. OnPlayerJoin and OnPlayerLeave keep the
 * mimic's room player and last faction up to date. When setup begins after a PLAY state,
 * Match_OnStateChanged rolls whether a leave is pending, with odds set by win or loss and by BOSS
 * or not. Run then joins while the mimic has no slot, and leaves when a leave is pending and the
 * other side has room, each after a rolled delay.
 */
using TalviNix.UI;
using UnityEngine;

namespace TalviNix.Mimics
{
    [CreateAssetMenuAttribute(fileName = "PlayerMimicBehaviorJoinLeave", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorJoinLeave")]
    public class PlayerMimicBehaviorJoinLeave : PlayerMimicBehaviorBase
    {
        public class JoinLeaveAction : PlayerActionBase
        {
            private MimicPlayerData _mimicPlayer;
            private PlayerMimicBehaviorJoinLeave _behaviorData;
            /// <summary>
            /// _lastLeaveAction starts the rejoin delay; _lastJoinAction starts the leave delay.
            /// </summary>
            private float _lastLeaveAction;
            private float _lastJoinAction;
            private float _currentJoinDelay;
            private float _currentLeaveDelay;
            /// <summary>
            /// Set by the roll at setup and cleared by LeaveRoom, so one roll leads to at most one
            /// leave.
            /// </summary>
            private bool _leavePending;
            /// <summary>
            /// Faction of the last slot held. It is kept after leaving so the next join can pick
            /// the opposite side. NONE means the mimic has not joined yet.
            /// </summary>
            private PlayerFaction _lastFaction = PlayerFaction.NONE;
            /// <summary>
            /// Set at PLAY and cleared by the roll, so the faction-change roll happens only on the
            /// first setup that follows a match.
            /// </summary>
            private bool _matchStartedBeforeSetup;

            public JoinLeaveAction(PlayerMimicBehaviorJoinLeave behaviorJoinLeave) : base(behaviorJoinLeave)
            {
                _behaviorData = behaviorJoinLeave;
            }

            public override void Initialise(MimicPlayerData mimicPlayerData)
            {
                GameManagers.Room.OnPlayerJoin += OnPlayerJoin;
                GameManagers.Room.OnPlayerLeave += OnPlayerLeave;
                GameManagers.Mimics.OnMimicPlayerUpdate += Run;
                GameManagers.Mimics.OnDisposeMimics += Dispose;
                _mimicPlayer = mimicPlayerData;

                GameManagers.Match.OnStateChanged += Match_OnStateChanged;
            }

            public void Dispose()
            {
                GameManagers.Room.OnPlayerJoin -= OnPlayerJoin;
                GameManagers.Room.OnPlayerLeave -= OnPlayerLeave;
                GameManagers.Mimics.OnMimicPlayerUpdate -= Run;
                GameManagers.Mimics.OnDisposeMimics -= Dispose;
                GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
            }

            private void Match_OnStateChanged(MatchManager.State state)
            {
                if(state == MatchManager.State.SETUP)
                {
                    // Both clocks restart and fresh delays are rolled at every setup.
                    _lastLeaveAction = Time.time;
                    _lastJoinAction = Time.time;
                    _currentJoinDelay = Random.Range(_behaviorData.joinDelayMin, _behaviorData.joinDelayMax);
                    _currentLeaveDelay = Random.Range(_behaviorData.leaveSlotMinWait, _behaviorData.leaveSlotMaxWait);
                    if(_mimicPlayer.RoomPlayer != null)
                    {
                        // With no PLAY since the last roll, the previous _leavePending value
                        // stands.
                        if(!_matchStartedBeforeSetup)
                        {
                            return;
                        }
                        _matchStartedBeforeSetup = false;
                        // Example: a winning BOSS mimic with changeFactionChanceWinBoss at 0.1
                        // sets a leave pending when Random.value is below 0.1. Non-BOSS factions
                        // use the Viking fields.
                        PlayerFaction winFaction = GameManagers.Match.Mode.GetWinningFaction();
                        if (_mimicPlayer.RoomPlayer.Faction == winFaction)
                        {
                            _leavePending = Random.value < (_mimicPlayer.RoomPlayer.Faction == PlayerFaction.BOSS ? _behaviorData.changeFactionChanceWinBoss : _behaviorData.changeFactionChanceWinViking);
                        }
                        else
                        {
                            _leavePending = Random.value < (_mimicPlayer.RoomPlayer.Faction == PlayerFaction.BOSS ? _behaviorData.changeFactionChanceLossBoss : _behaviorData.changeFactionChanceLossViking);
                        }
                        return;
                    }
                    // Without a room player there is nothing to leave.
                    _leavePending = false; 
                    return;
                } else if (state == MatchManager.State.PLAY)
                {
                    this._matchStartedBeforeSetup = true;
                }
                
            }

            public void Run()
            {
                if (GameManagers.Match.GetStateServer() != MatchManager.State.SETUP)
                {
                    return;
                }

                // Unlike the other guards this does not return. The clocks are held at now while
                // the lobby is hidden, so both delays count from when it appears.
                if (Menu<LobbyMenu>.Instance == null)
                {
                    _lastJoinAction=Time.time;
                    _lastLeaveAction=Time.time;
                }
                if (_mimicPlayer.RoomPlayer == null)
                {
                    // The first join has no delay. Later rejoins wait _currentJoinDelay after the
                    // last leave.
                    if (_lastFaction == PlayerFaction.NONE)
                    {
                        JoinRoom();
                    }
                    else
                    {
                        if(Time.time - _lastLeaveAction > _currentJoinDelay)
                        {
                            JoinRoom();
                        }
                    }
                }
                else
                {
                    if (_leavePending)
                    {
                        // While the other side has no free slot, the join clock keeps moving
                        // forward, so the leave delay restarts from when a slot opens.
                        if (!CanChangeFaction())
                        {
                            _lastJoinAction = Time.time;
                            return;
                        }
                        if (Time.time - _lastJoinAction > _currentLeaveDelay)
                        {
                            LeaveRoom();
                        }
                    }
                }
            }

            public void JoinRoom()
            {
                if (_mimicPlayer.RoomPlayer != null)
                {
                    return;
                }
                // A slot counts as free if it is neither blocked nor bot-only, and is either empty
                // or held by a bot.
                int numFreeSide1 = GameManagers.Room.GetSlotsCount(s => !s.blockedSlot && !s.onlyForBots && (s.player == null || s.player.IsBot()) && s.Faction == PlayerFaction.BOSS);
                int numFreeSide2 = GameManagers.Room.GetSlotsCount(s => !s.blockedSlot && !s.onlyForBots && (s.player == null || s.player.IsBot()) && s.Faction == PlayerFaction.HERO);
                CharacterDescription charDesc = null;
                if (numFreeSide1 > 0 && numFreeSide2 > 0)
                {
                    // On the first join the mimic picks BOSS when Random.value exceeds the ratio,
                    // so a ratio of 0.7 gives HERO about 70% of the time. Later joins flip: after
                    // HERO it joins BOSS, after anything else it joins HERO.
                    PlayerFaction faction = _lastFaction == PlayerFaction.NONE ? (UnityEngine.Random.value > _behaviorData.heroToBossFirstJoinRatio ? PlayerFaction.BOSS : PlayerFaction.HERO) : (_lastFaction == PlayerFaction.HERO ? PlayerFaction.BOSS : PlayerFaction.HERO);
                    // The customization config is looked up for the chosen faction and the avatar
                    // of the new description.
                    charDesc = GameManagers.Characters.CreateDescription(faction, 0);
                    GameManagers.Room.PlayerJoin(_mimicPlayer.Description, faction, _mimicPlayer.Couch.GroupId, charDesc,
                        _mimicPlayer.Customization.GetCustomizationConfig(faction, charDesc.avatarId));
                }
                else
                {
                    // Only one side has room, so the mimic joins it whatever its last faction was.
                    if (numFreeSide1 > 0)
                    {
                        charDesc = GameManagers.Characters.CreateDescription(PlayerFaction.BOSS, 0);
                        GameManagers.Room.PlayerJoin(_mimicPlayer.Description, PlayerFaction.BOSS, _mimicPlayer.Couch.GroupId, charDesc,
                            _mimicPlayer.Customization.GetCustomizationConfig(PlayerFaction.BOSS, charDesc.avatarId));

                    }
                    else if (numFreeSide2 > 0)
                    {
                        charDesc = GameManagers.Characters.CreateDescription(PlayerFaction.HERO, 0);
                        GameManagers.Room.PlayerJoin(_mimicPlayer.Description, PlayerFaction.HERO, _mimicPlayer.Couch.GroupId, charDesc,
                            _mimicPlayer.Customization.GetCustomizationConfig(PlayerFaction.HERO, charDesc.avatarId));
                    }
                }
                // Stamped even when no slot was free and nothing was joined.
                _lastJoinAction = Time.time;
            }

            public bool CanChangeFaction()
            {
                // True when at least one free slot exists on any faction other than _lastFaction.
                return GameManagers.Room.GetSlotsCount(s => !s.blockedSlot && !s.onlyForBots && (s.player == null || s.player.IsBot()) && s.Faction != _lastFaction) > 0;
            }

            public void LeaveRoom()
            {
                if (_mimicPlayer.RoomPlayer == null)
                {
                    return;
                }
                GameManagers.Room.PlayerLeave(_mimicPlayer.RoomPlayer);
                // Restarts the rejoin delay.
                _lastLeaveAction = Time.time;
                _leavePending = false;
            }

            private void OnPlayerJoin(PlayerDescription desc, IGameRoomPlayer player)
            {
                if (desc == _mimicPlayer.Description)
                {
                    // JoinRoom does not set RoomPlayer. This handler sets it, and records the
                    // faction, when the join event for this mimic's description arrives.
                    _mimicPlayer.RoomPlayer = player;
                    _lastFaction = _mimicPlayer.RoomPlayer.Faction;
                }
            }

            private void OnPlayerLeave(IGameRoomPlayer player)
            {
                if (_mimicPlayer.RoomPlayer == player)
                {
                    _mimicPlayer.RoomPlayer = null;
                    // Restarts the rejoin clock for any leave of this mimic's player, not only
                    // leaves made by LeaveRoom.
                    _lastLeaveAction = Time.time;
                }
            }
        }

        [Header("Parameters")]
        [Range(0, 1)]
        public float heroToBossFirstJoinRatio=0.5f;
        /// <summary>
        /// Range of the wait between leaving and rejoining.
        /// </summary>
        public float joinDelayMin=0.5f;
        public float joinDelayMax=1.5f;
        [Header("Faction change")]
        public float leaveSlotMinWait=1;
        public float leaveSlotMaxWait=2;
        [Range(0, 1)]
        public float changeFactionChanceWinBoss;
        [Range(0, 1)]
        public float changeFactionChanceWinViking;
        [Range(0, 1)]
        public float changeFactionChanceLossBoss;
        [Range(0, 1)]
        public float changeFactionChanceLossViking;
        public float changeFactionLeaveSlotMinTime;
        public float changeFactionLeaveSlotMaxTime;

        public override bool ForHostOnly()
        {
            return false;
        }

        public override bool IsUnique()
        {
            return false;
        }

        public override PlayerActionBase GetAction(MimicPlayerData mimicPlayerData)
        {
            JoinLeaveAction action = new JoinLeaveAction(this);
            action.Initialise(mimicPlayerData);
            return action;
        }
    }
}
