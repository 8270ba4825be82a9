/*
 * Local IGameRoomManager that wraps a GameRoom component on the same GameObject. On Awake it keeps
 * the object across scene loads, registers itself as GameManagers.Room and subscribes to the
 * GameRoom's events, re-raising each one through its own events. On Start it adds the local group.
 * Most members forward straight to GameRoom; bots are added as join requests that carry an AI
 * level and are removed by predicate searches. The subclasses only change which state CreateGame
 * activates: lobby, mode launch or tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using Bolt;
using TalviNix.Game;
using UnityEngine;

namespace TalviNix
{
    public class LocalGameRoom : MonoBehaviour, IGameRoomManager
    {
        private GameRoom _gameRoom;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            // Makes this room reachable through GameManagers.Room; OnDestroy clears the reference
            // again.
            GameManagers.Room = this;

            // Needs a GameRoom component on the same GameObject; without one, the event
            // subscriptions below throw.
            _gameRoom = GetComponent<GameRoom>();
            _gameRoom.OnPlayerJoin += _OnPlayerJoin;
            _gameRoom.OnPlayerLeave += _OnPlayerLeave;
            _gameRoom.OnPlayerReadyChange += _OnPlayerReadyChange;
            _gameRoom.OnPlayerVoteChange += _OnPlayerVoteChange;
            _gameRoom.OnGroupJoin += _OnGroupJoin;
            _gameRoom.OnGroupLeave += _OnGroupLeave;
            _gameRoom.OnSlotSwap += _OnSlotSwap;
        }

        private void Start()
        {
            // The local group gets id 1, the platform user's moniker and one member per configured
            // slot, e.g. 4 slots give a group of size 4.
            AddGroup(1, GameManagers.Platform.Users.Moniker(), _gameRoom.slots.Count);
        }

        private void OnDestroy()
        {
            GameManagers.Room = null;
        }

        // IGameRoomManager implementation

        // Properties
        public int Identifier() => _gameRoom.LocalGroupId();

        public void ConfigureSlots(GameRoom.RoomSlotInfo[] roomSlotInfos) => _gameRoom.ConfigureSlots(roomSlotInfos);

        public int AvailableSlots => _gameRoom.AvailableSlots();

        public int LocallyJoinedCount => _gameRoom.LocallyJoinedCount();

        // Control room

        public virtual void CreateGame()
        {
            GameState<GameStateLobby>.Activate();
        }

        public void Shutdown() { }

        /// <summary>
        /// The room counts as ready once GameRoom reports a local group id other than -1.
        /// </summary>
        public bool IsReady() => _gameRoom.LocalGroupId() != -1;

        public void PlayerJoin(PlayerDescription playerDescription, PlayerFaction faction, int groupId = -1,
            CharacterDescription characterDescription = null, Progression.CustomizationConfig customization = null)
        {
            _gameRoom.JoinRequest(playerDescription, faction, groupId, characterDescription, customization);
        }

        public void PlayerLeave(IGameRoomPlayer player)
        {
            _gameRoom.Leave(player, false);
        }

        /// <summary>
        /// A bot is a PlayerDescription with only aiLevel set. This overload lets GameRoom pick the
        /// character, while the overload below passes an explicit character description and takes
        /// the faction from it.
        /// </summary>
        public void AddBotPlayer(PlayerFaction faction, int level, bool lateJoiner)
        {
            var description = new PlayerDescription
            {
                aiLevel = level
            };

            _gameRoom.JoinRequest(description, faction, lateJoin: lateJoiner);
        }

        public void AddBotPlayer(PlayableCharacterDescription description, int level, bool lateJoiner = false)
        {
            var playerDescription = new PlayerDescription
            {
                aiLevel = level
            };

            _gameRoom.JoinRequest(playerDescription, description.faction, characterDescription: description.characterDescription, lateJoin: lateJoiner);
        }

        /// <summary>
        /// Searches slots that hold a bot of the given faction; with excludeLocked true, slots
        /// marked onlyForBots are skipped. Nothing happens if no slot matches.
        /// </summary>
        public void RemoveBotPlayer(PlayerFaction faction, bool excludeLocked = false)
        {
            var playerSlot = _gameRoom.FindPlayerSlot(s => s.player != null && s.player.IsBot() && s.Slot.Faction == faction
                                                                            && (excludeLocked ? !s.Slot.onlyForBots : true));

            if (playerSlot != null)
                _gameRoom.Leave(playerSlot.player, false);
        }

        /// <summary>
        /// Searches only local players, matching by slot id; a missing bot is ignored.
        /// </summary>
        public void RemoveBotPlayer(int slotId)
        {
            var player = _gameRoom.FindLocalPlayer(p => p.IsBot() && p.SlotId == slotId);

            if (player != null)
                _gameRoom.Leave(player, false);
        }

        /// <summary>
        /// Matches the bot's description name with string.Equals, which is an exact, case-sensitive
        /// comparison.
        /// </summary>
        public void RemoveBotPlayer(string name)
        {
            var player = _gameRoom.FindLocalPlayer(p => p.IsBot() && p.Description.name.Equals(name));

            if (player != null)
                _gameRoom.Leave(player, false);
        }

        public bool IsGroupReady(int groupId) => _gameRoom.IsGroupReady(groupId);

        public void SetPlayerVote(IGameRoomPlayer player, int option) => _gameRoom.SetPlayerVote(player, option);

        public void SetPlayerReady(IGameRoomPlayer player, bool ready) => _gameRoom.SetPlayerReady(player, ready);

        public void TriggerPlayerEmote(IGameRoomPlayer player, int emote) { }

        // UI

        public int GetPlayerCount(bool includeLateJoiners = true) => _gameRoom.players.Count;

        public int GetBotPlayerCount() => _gameRoom.botPlayerCount;

        public IGameRoomPlayer GetPlayer(int index) => _gameRoom.players[index];

        /// <summary>
        /// A player is local if it belongs to the local group, or if its description is a mimic
        /// whatever its group.
        /// </summary>
        public bool IsLocal(IGameRoomPlayer player) => player.GroupId == _gameRoom.LocalGroupId() || player.Description.isMimic;

        /// <summary>
        /// Scans the whole player list, bots and remote players included; e.g. with three of five
        /// players ready it returns 3.
        /// </summary>
        public int GetReadyPlayersCount()
        {
            int count = 0;

            for (int i = 0; i < _gameRoom.players.Count; ++i)
                if (_gameRoom.players[i].IsReady)
                    ++count;

            return count;
        }

        public int GetGroupCount() => _gameRoom.GetGroupCount();

        public int GetSlotsCount(System.Predicate<GameRoom.PlayerSlot> predicate) => _gameRoom.GetSlotsCount(predicate);

        /// <summary>
        /// A local room always reports groups as present and no unassigned players, whatever the
        /// GameRoom holds.
        /// </summary>
        public bool AreGroupsPresent() => true;

        public int GetUnassignedPlayersCount() => 0;

        // IGameRoom implementation

        public bool AreHumanPlayersReady() => _gameRoom.AreHumanPlayersReady();

        // Helpers
        public IGameRoomPlayer FindPlayer(System.Predicate<IGameRoomPlayer> predicate) => _gameRoom.FindPlayer(predicate);

        public List<IGameRoomPlayer> FindPlayers(System.Predicate<IGameRoomPlayer> predicate) => _gameRoom.FindPlayers(predicate);

        public IGameRoomPlayer FindLocalPlayer(System.Predicate<IGameRoomPlayer> predicate) => _gameRoom.FindLocalPlayer(predicate);

        public IGameRoomPlayer FindPlayer<T>(System.Predicate<T> predicate) where T : PlayerDescription => _gameRoom.FindPlayer<T>(predicate);

        /// <summary>
        /// groupId -1 stands for the local group: it is resolved to GameRoom's local id, and that
        /// group's late joiners are spawned before the group is integrated. Any other id is
        /// integrated without spawning.
        /// </summary>
        public void IntegrateGroup(int groupId)
        {
            if (groupId == -1)
            {
                groupId = _gameRoom.LocalGroupId();
                _SpawnLateCharacters(_gameRoom.LocalGroupId());
            }

            _gameRoom.IntegrateGroup(groupId);
        }

        public int AddGroup(int id, string moniker, int size)
        {
            return _gameRoom.AddGroup(id, moniker, size);
        }

        public void RemoveGroup(int id)
        {
            _gameRoom.RemoveGroup(id);
        }

        /// <summary>
        /// Spawns a character for each late-joining player of the group, found through
        /// GameManagers.Room, and starts the late-spawn effect on each entity once it is spawned.
        /// </summary>
        private void _SpawnLateCharacters(int group)
        {
            System.Action<PlayerEntity> _OnSpawn = (e)=>
            {
                StartCoroutine(_LateSpawnFx(e));
            };
            
            foreach (var p in GameManagers.Room.FindPlayers(p => p.GroupId == group && p.IsLateJoiner))
                GameManagers.Characters.SpawnCharacter(p, null, _OnSpawn);
        }

        /// <summary>
        /// Waits until the entity has an avatar state and grants 7 seconds of invulnerability. Four
        /// seconds later it plays the late-join effect for everyone at the avatar's position, so
        /// the effect lands inside the invulnerable window.
        /// </summary>
        private IEnumerator _LateSpawnFx(PlayerEntity e)
        {
            yield return new WaitUntil(() => (e.AvatarState != null));
            
            e.AvatarState.SetInvulnerabilityForTime(7f);
            
            yield return new WaitForSeconds(4f);
            
            int _;
            
            var data = new GameFxManager.PlayFxData(e.AvatarState.Id, new[] { e.AvatarState.transform.position });
            GameManagers.Fx.Play(FxTarget.Everyone, GameManagers.Fx.lateJoin, data, out _);
        }

        /// <summary>
        /// Mirrored by the private handlers below from GameRoom's events, so subscribers attach
        /// here rather than to GameRoom.
        /// </summary>
        public event PlayerJoinHandler OnPlayerJoin;
        public event PlayerLeaveHandler OnPlayerLeave;
        public event PlayerReadyChangeHandler OnPlayerReadyChange;
        public event PlayerVoteChangeHandler OnPlayerVoteChange;
        public event GroupEventHandler OnGroupJoin;
        public event GroupEventHandler OnGroupLeave;
        public event PlayerEmoteHandler OnPlayerEmote;
        public event PlayerSlotSwapHandler OnSlotSwap;
        public event PlayerReplaceHandler OnPlayerReplace;

        private void _OnPlayerJoin(PlayerDescription description, IGameRoomPlayer player)
        {
            OnPlayerJoin?.Invoke(description, player);
        }
        /// <summary>
        /// keepCharacter is dropped; subscribers receive only the player.
        /// </summary>
        private void _OnPlayerLeave(IGameRoomPlayer player, bool keepCharacter)
        {
            OnPlayerLeave?.Invoke(player);
        }
        private void _OnPlayerReadyChange(IGameRoomPlayer player)
        {
            OnPlayerReadyChange?.Invoke(player);
        }
        private void _OnPlayerVoteChange(IGameRoomPlayer player)
        {
            OnPlayerVoteChange?.Invoke(player);
        }
        private void _OnGroupJoin(string moniker, int size, int groupId)
        {
            OnGroupJoin?.Invoke(moniker, size, groupId);
        }
        private void _OnGroupLeave(string moniker, int size, int groupId)
        {
            OnGroupLeave?.Invoke(moniker, size, groupId);
        }
        private void _OnSlotSwap(GameRoom.PlayerSlot slot1, GameRoom.PlayerSlot slot2)
        {
            OnSlotSwap?.Invoke(slot1, slot2);
        }

        public void SetPlayerTeam(IGameRoomPlayer player, int teamId)
        {
        }
    }

    /// <summary>
    /// Single-player room: sets single-player couch input and goes straight to the mode launch
    /// state instead of the lobby.
    /// </summary>
    public class SinglePlayerGameRoom : LocalGameRoom
    {
        public override void CreateGame()
        {
            InputManager.Instance.SinglePlayerCouch = true;
            GameState<GameStateModeLaunch>.Activate();
        }
    }

    /// <summary>
    /// Tutorial room: same input setup, but it activates the tutorial state.
    /// </summary>
    public class TutorialGameRoom : LocalGameRoom
    {
        public override void CreateGame()
        {
            InputManager.Instance.SinglePlayerCouch = true;
            GameState<GameStateTutorial>.Activate();
        }
    }
}
