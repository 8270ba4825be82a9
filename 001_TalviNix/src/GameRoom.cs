/*
 * Keeps the lobby model for a match: an ordered list of seats built from RoomSlotInfo, the groups
 * of connected participants, and the Player entries bound to those seats. JoinRequest goes through
 * _AddPlayerToMasterRoom, which picks a seat and may push out a bot that holds it; Join goes
 * through _AddPlayer and _FindSlaveSlot with an explicit team filter. Leave unbinds the seat, puts
 * back a bot that a late joiner displaced, and returns local bot ids and names to their pools. The
 * slots, players, groups, _localGroup and replacementTable state is shared by every path, and
 * events report each change. ConfigureSlots has to run before AddGroup, because group capacity is
 * counted from usable slots.
 */
using System;
using System.Collections.Generic;

using TalviNix.Utils;

using UnityEngine;
using TalviNix.CustomParameters;
using TalviNix.Progression;

namespace TalviNix
{
    public class GameRoom : MonoBehaviour
    {
        /// <summary>
        /// Per-seat setup consumed by ConfigureSlots; the position of an entry in the array becomes
        /// the seat's id.
        /// </summary>
        [Serializable]
        public struct RoomSlotInfo
        {
            public PlayerFaction faction;
            public int teamId;
        }

        /// <summary>
        /// Indexed by seat id in _GetSlotColor, so it needs an entry for every configured seat.
        /// </summary>
        public ColorsList slotColors;
        public ColorsList alternateColors;

        /// <summary>
        /// One seat in the room. It is registered with the custom-parameter system as a modifiable
        /// container, and it can hold a shallow copy whose flags take precedence when read through
        /// Slot.
        /// </summary>
        [Serializable]
        public class PlayerSlot : IModifiableContainer
        {
            [SerializeField] private PlayerFaction faction;
            /// <summary>
            /// When a copy exists, the copy's blockedSlot decides the result, but the faction
            /// returned is still this instance's own field. A blocked seat reports NONE, so faction
            /// comparisons against any real faction skip it.
            /// </summary>
            public PlayerFaction Faction
            {
                get
                {
                    if (_safeCopy != null)
                    {
                        if (!_safeCopy.blockedSlot)
                            return faction;

                        return PlayerFaction.NONE;
                    }

                    if (!blockedSlot)
                        return faction;

                    return PlayerFaction.NONE;
                }
                // Writes only this instance's field; an existing copy keeps the faction it was
                // cloned with.
                set { faction = value; }
            }

            [SerializeField] public int teamId;

            /// <summary>
            /// Index in slots, assigned by ConfigureSlots; it selects the seat colour and forms the
            /// container name.
            /// </summary>
            [HideInInspector] public int id;
            /// <summary>
            /// Back-reference to the occupant, kept in step with Player.Slot by _AddPlayerToSlot,
            /// _SwapPlayerSlots and Leave.
            /// </summary>
            [HideInInspector] public Player player;

            /// <summary>
            /// Seats flagged this way are left out of MaximumSlots and are rejected for humans by
            /// the seat-search predicates.
            /// </summary>
            [BoolModifiableParam("OnlyForBots", true)]
            [HideInInspector] public bool onlyForBots;

            /// <summary>
            /// A blocked seat reports faction NONE and is left out of MaximumSlots.
            /// </summary>
            [BoolModifiableParam("BlockedSlot", true)]
            [HideInInspector] public bool blockedSlot;

            /// <summary>
            /// Seat-search code reads flags and faction through this property so that values on an
            /// active copy apply.
            /// </summary>
            public PlayerSlot Slot
            {
                get { return _safeCopy ?? this; }
            }

            public const string c_slotPrefix = "RSlot_";

            private string _genName;

            /// <summary>
            /// Built on first read and cached, e.g. id 3 gives "RSlot_3"; changing id afterwards
            /// does not change the cached name.
            /// </summary>
            public string ContainerName
            {
                get
                {
                    if (string.IsNullOrEmpty(_genName))
                        _genName = c_slotPrefix + id;

                    return _genName;
                }
            }

            private bool _isCopy;
            private PlayerSlot _safeCopy;

            public bool IsCopy
            {
                get { return _isCopy; }
            }

            /// <summary>
            /// MemberwiseClone copies every field, including the occupant reference and faction.
            /// The copy's _safeCopy points at itself, so the copy's Slot returns the copy and its
            /// Faction follows its own blockedSlot.
            /// </summary>
            public void CreateShallowCopy()
            {
                _safeCopy  = MemberwiseClone() as PlayerSlot;
                _isCopy    = false;

                _safeCopy._isCopy = false;
                _safeCopy._isCopy = true;

                _safeCopy._safeCopy = _safeCopy;
            }

            /// <summary>
            /// Afterwards Slot and Faction fall back to this instance's own fields.
            /// </summary>
            public void DestroyShallowCopy()
            {
                _safeCopy = null;
            }

            /// <summary>
            /// Returns null before CreateShallowCopy or after DestroyShallowCopy.
            /// </summary>
            public IModifiableContainer GetShallowCopy()
            {
                return _safeCopy;
            }
        };

        /// <summary>
        /// Order matters: Find takes the lowest index and FindLast the highest. Local humans are
        /// placed from the front and bots, and usually remotes, from the back.
        /// </summary>
        public List<PlayerSlot> slots                  = new List<PlayerSlot>();
        /// <summary>
        /// When true, remote humans are seated from the end of slots; when false, from the front
        /// like local ones.
        /// </summary>
        public bool             inverseOrderForRemotes = true;

        /// <summary>
        /// Every Player known to the room, humans and bots, whether or not they currently hold a
        /// seat.
        /// </summary>
        [HideInInspector]
        public List<Player> players = new List<Player>();

        /// <summary>
        /// The first group added becomes _localGroup.
        /// </summary>
        [HideInInspector]
        public List<Group> groups = new List<Group>();

        /// <summary>
        /// Returns -1 until AddGroup has created the first group.
        /// </summary>
        public int LocalGroupId()
        {
            if (_localGroup == null)
                return -1;

            return _localGroup.id;
        }

        public int GetGroupCount()
        {
            return groups.Count;
        }

        /// <summary>
        /// Treats one group as local; e.g. 3 groups gives 2, and an empty list gives 0 instead of
        /// -1.
        /// </summary>
        public int GetNonLocalGroupCount()
        {
            return Mathf.Max(0, groups.Count - 1);
        }

        public event PlayerJoinHandler        OnPlayerJoin;
        public event PlayerLeaveRoomHandler   OnPlayerLeave;
        public event PlayerReadyChangeHandler OnPlayerReadyChange;
        public event PlayerReadyChangeHandler OnPlayerVoteChange;
        public event GroupEventHandler        OnGroupJoin;
        public event GroupEventHandler        OnGroupLeave;
        public event PlayerSlotSwapHandler    OnSlotSwap;
        public event PlayerReplaceHandler     OnPlayerReplace;

        /// <summary>
        /// Scans in join order and returns the first match, or null.
        /// </summary>
        public IGameRoomPlayer FindPlayer(Predicate<IGameRoomPlayer> predicate)
        {
            for (int p = 0; p < players.Count; p++)
            {
                Player player = players[p];
                if (predicate(player))
                    return player;
            }

            return null;
        }

        public List<IGameRoomPlayer> FindPlayers(Predicate<IGameRoomPlayer> predicate)
        {
            List<IGameRoomPlayer> result = new List<IGameRoomPlayer>();

            for (int p = 0; p < players.Count; p++)
            {
                Player player = players[p];
                if (predicate(player))
                    result.Add(player);
            }

            return result;
        }

        /// <summary>
        /// Considers only players whose GroupId equals the local group's id, so a local group must
        /// already exist.
        /// </summary>
        public IGameRoomPlayer FindLocalPlayer(Predicate<IGameRoomPlayer> predicate)
        {
            for (int p = 0; p < players.Count; p++)
            {
                Player player = players[p];
                if (player.GroupId != _localGroup.id)
                    continue;

                if (predicate(player))
                    return player;
            }

            return null;
        }

        /// <summary>
        /// Requires the exact runtime type of the description; subclasses of T do not match.
        /// </summary>
        public IGameRoomPlayer FindPlayer<T>(Predicate<T> predicate) where T : PlayerDescription
        {
            for (int p = 0; p < players.Count; p++)
            {
                Player player = players[p];

                if (player.Description.GetType() != typeof(T))
                    continue;

                if (predicate(player.Description as T))
                    return player;
            }

            return null;
        }

        public int GetSlotsCount(Predicate<PlayerSlot> predicate)
        {
            int count = 0;
            for (int i = slots.Count - 1; i >= 0; i--)
            {
                if (predicate(slots[i]))
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Clears the local group and fills the bot name pool. CreateBotName draws from that pool
        /// without replacement, and Leave gives names of local bots back.
        /// </summary>
        private void Awake()
        {
            _localGroup = null;
            _botNames.AddRange(new []{ "<i>Saboteur</i>", "<i>Botany</i>", "<i>Bottle</i>", "<i>Lobotomy</i>", "<i>Abbot</i>", "<i>Botch</i>", "<i>Bottox</i>", "<i>Bottom</i>" });
        }

        /// <summary>
        /// Rebuilds the seat list from scratch and replaces the group id list; players and groups
        /// are not touched. Each seat also passes i + 1 to the new list's FreeId, the same call
        /// RemoveGroup uses to give back an internally assigned id, e.g. 4 infos give seats 0 to 3
        /// and values 1 to 4. Seats are registered with the custom-parameter system only when it is
        /// present.
        /// </summary>
        public void ConfigureSlots(RoomSlotInfo[] roomSlotInfos)
        {
            _groupIds            = new IdList();

            slots.Clear();
            for (int i = 0; i < roomSlotInfos.Length; i++)
            {
                PlayerSlot slot = new PlayerSlot();
                slot.Faction  = roomSlotInfos[i].faction;
                slot.teamId = roomSlotInfos[i].teamId;
                slot.id       = i;
                slots.Add(slot);

                _groupIds.FreeId(i + 1);

                if (GameManagers.CustomParams != null)
                    GameManagers.CustomParams.AddContainer(slots[i]);
            }
        }

        /// <summary>
        /// Counts only entries in each group's players list, so bots do not consume capacity here.
        /// Example: 6 usable seats, one group with 2 players and one empty group gives 6 - (2 + 1)
        /// = 3.
        /// </summary>
        public int AvailableSlots()
        {
            int currentPlayers = 0;

            // Each group occupies at least one slot
            for (int g = 0; g < groups.Count; g++)
                currentPlayers += Mathf.Max(1, groups[g].players.Count);

            return MaximumSlots() - currentPlayers;
        }

        /// <summary>
        /// Usable seats are those neither blocked nor bot-only, read through any active copy.
        /// </summary>
        public int MaximumSlots()
        {
            return GetSlotsCount((s) => !s.Slot.blockedSlot && !s.Slot.onlyForBots);
        }

        /// <summary>
        /// Counts humans in the local group and requires one to exist.
        /// </summary>
        public int LocallyJoinedCount()
        {
            return _localGroup.players.Count;
        }

        /// <summary>
        /// Returns -1 when capacity is short (e.g. AvailableSlots 2 and size 3) or the id is
        /// already taken. An id of -1 draws an internal id, which RemoveGroup gives back later.
        /// OnGroupJoin receives the requested id, so it sees -1 for internally numbered groups.
        /// </summary>
        public virtual int AddGroup(int id, string moniker, int size)
        {
            if (AvailableSlots() < size)
                return -1;

            Group existingGroup = groups.Find((g) => g.id == id);
            // For a known external id, only a non-empty moniker is applied; no new group and no
            // event.
            if (id != -1 && existingGroup != null)
            {
                if (!string.IsNullOrEmpty(moniker))
                    existingGroup.moniker = moniker;

                return -1;
            }

            Group group = new Group();

            if (id == -1)
            {
                group.id         = _groupIds.GetId();
                group.externalId = false;
            }
            else
            {
                group.id         = id;
                group.externalId = true;
            }

            group.moniker = moniker;
            group.size    = size;

            groups.Add(group);

            Debug.LogWarningFormat("Adding group {0} {1}", group.id, group.externalId);

            // The first group ever added becomes the local one and stays so while later groups are
            // added.
            if (_localGroup == null)
                _localGroup = group;

            if (OnGroupJoin != null)
                OnGroupJoin(moniker, size, id);

            return group.id;
        }

        /// <summary>
        /// Removes the group's humans through Leave, gives back an internal id, drops the group and
        /// raises OnGroupLeave.
        /// </summary>
        public virtual void RemoveGroup(int groupId)
        {
            Group group = groups.Find((g) => g.id == groupId);
            if (group != null)
            {
                // Goes backwards because Leave removes each player from group.players.
                for (int i = group.players.Count - 1; i >= 0; i--)
                {
                    Leave(group.players[i], false);
                }

                if (!group.externalId)
                    _groupIds.FreeId(group.id);

                groups.Remove(group);

                if (OnGroupLeave != null)
                    OnGroupLeave(group.moniker, group.size, group.id);
            }
        }

        /// <summary>
        /// Same teardown as the id overload, but it raises no OnGroupLeave.
        /// </summary>
        public virtual void RemoveGroup(Group group)
        {
            if (group != null)
            {
                for (int i = group.players.Count - 1; i >= 0; i--)
                {
                    Leave(group.players[i], false);
                }

                if (!group.externalId)
                    _groupIds.FreeId(group.id);

                groups.Remove(group);
            }
        }

        /// <summary>
        /// False for an unknown group or for any null or unready human; a group with no humans
        /// counts as ready. Bots are not checked.
        /// </summary>
        public bool IsGroupReady(int groupId)
        {
            Group group = null;
            for (int g = groups.Count - 1; g >= 0; g--)
            {
                if (groups[g] == null)
                    continue;

                if (groups[g].id == groupId)
                {
                    group = groups[g];
                    break;
                }
            }

            if (group == null)
                return false;

            for (int p = group.players.Count - 1; p >= 0; p--)
            {
                if (group.players[p] == null)
                    return false;

                if (!group.players[p].IsReady)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Ends the late-join state for the group's humans and bots. For each one that had
        /// displaced a bot (see replacementTable), that bot is now removed for good with
        /// keepCharacter false, which also detaches its character and frees its id and name.
        /// Nothing is done for bots when the group has no bot list.
        /// </summary>
        public virtual void IntegrateGroup(int groupId)
        {
            Group group = null;
            for (int g = 0; g < groups.Count; g++)
            {
                if (groups[g].id == groupId)
                {
                    group = groups[g];
                    break;
                }
            }

            if (group == null)
                return;

            for (int p = 0; p < group.players.Count; p++)
            {
                if (group.players[p].IsLateJoiner)
                {
                    group.players[p].IsLateJoiner = false;
                    // The entry is dropped after the Leave call, so the late joiner's own later
                    // Leave no longer restores that bot.
                    if (replacementTable.ContainsKey(group.players[p]) && replacementTable[group.players[p]] != null)
                    {
                        Leave(replacementTable[group.players[p]], false);
                        replacementTable.Remove(group.players[p]);
                    }
                }
            }

            if (group.bots == null)
                return;

            for (int b = 0; b < group.bots.Count; b++)
            {
                if (group.bots[b].IsLateJoiner)
                {
                    group.bots[b].IsLateJoiner = false;
                    if (replacementTable.ContainsKey(group.bots[b]) && replacementTable[group.bots[b]] != null)
                    {
                        Leave(replacementTable[group.bots[b]], false);
                        replacementTable.Remove(group.bots[b]);
                    }
                }
            }
        }

        /// <summary>
        /// Group -1 means the local group. For a human or mimic already in the group under the same
        /// localId, a request for the same faction is ignored with no event. Humans are capped at
        /// usable seats minus the other groups, e.g. 8 seats and 3 groups allow 6; a full group of
        /// 6 can still switch faction (6 &lt; 7) because the old entry leaves. Bots skip the cap.
        /// OnPlayerJoin fires even when no player was created, with null.
        /// </summary>
        public virtual void JoinRequest(PlayerDescription playerDescription, PlayerFaction faction, int groupId = -1, CharacterDescription characterDescription = null, CustomizationConfig customization = null, bool lateJoin = false)
        {
            Player alreadyFactionPlayer = null;
            Player newPlayer            = null;

            Group group;
            if (groupId == -1)
                group = _localGroup;
            else
                group = groups.Find((g) => g.id == groupId);

            if (group != null)
            {
                if (playerDescription.aiLevel == 0 || playerDescription.isMimic)
                    alreadyFactionPlayer = FindPlayer((p) => p.GroupId == group.id && p.Description.localId == playerDescription.localId) as Player;

                if (alreadyFactionPlayer != null && alreadyFactionPlayer.Faction == faction)
                    return;

                int remotePlayers = group.players.Count;
                int allowedRemotes = MaximumSlots() - GetNonLocalGroupCount();

                if (remotePlayers < allowedRemotes + (alreadyFactionPlayer != null ? 1 : 0) ||
                    (playerDescription.aiLevel != 0 && !playerDescription.isMimic))
                {
                    newPlayer = _AddPlayerToMasterRoom(playerDescription, faction, group, false, characterDescription, customization, lateJoin);
                }

                // Keeps the recorded group size equal to its human count after the add.
                group.size = group.players.Count;

                // The old entry is dropped only once the new one got a seat, so a failed faction
                // change keeps the player where they were.
                if (alreadyFactionPlayer != null && newPlayer != null)
                    Leave(alreadyFactionPlayer, false);
            }

            if (OnPlayerJoin != null)
                OnPlayerJoin(playerDescription, newPlayer);
        }

        /// <summary>
        /// Records the group's human count before the join. An entry with the same group id and
        /// localId is refreshed (name and character) and seated only if it has no seat and noSlot
        /// is false. Otherwise a new player is created through _AddPlayer. In both cases teamId
        /// limits the seat search.
        /// </summary>
        public virtual void Join(PlayerDescription playerDescription, PlayerFaction faction, int groupId, bool ready, CharacterDescription characterDescription, CustomizationConfig customization, bool lateJoiner, bool noSlot, int teamId)
        {
            Group group;
            if (groupId == -1)
                group = _localGroup;
            else
                group = groups.Find((g) => g.id == groupId);

            // Records the human count as it is before this join.
            if (group != null)
                group.size = group.players.Count;

            Player alreadyExistingPlayer = FindPlayer((p) => p.GroupId == groupId && p.Description.localId == playerDescription.localId) as Player;
            if (alreadyExistingPlayer != null)
            {
                alreadyExistingPlayer.Description.name = playerDescription.name;
                GameManagers.Characters.AttachToPlayer(alreadyExistingPlayer, characterDescription, customization);

                if (alreadyExistingPlayer.Slot == null && !noSlot)
                {
                    PlayerSlot slot = _FindSlaveSlot(faction, groupId == LocalGroupId(), alreadyExistingPlayer.IsBot(), teamId);
                    if (slot != null)
                        _AddPlayerToSlot(alreadyExistingPlayer, slot, alreadyExistingPlayer.Description, groupId, ready, characterDescription, customization);

                    if (OnPlayerJoin != null)
                        OnPlayerJoin(playerDescription, alreadyExistingPlayer);
                }
            }
            else
            {
                Player player = _AddPlayer(playerDescription, faction, groupId, ready, characterDescription, customization, lateJoiner, noSlot, teamId);
                GameManagers.Characters.AttachToPlayer(player, characterDescription, customization);

                if (OnPlayerJoin != null)
                    OnPlayerJoin(playerDescription, player);
            }
        }

        /// <summary>
        /// Unbinds the seat and raises OnPlayerLeave while the player is still in the room lists.
        /// If the player had displaced a bot, that bot is put back into the freed seat. With
        /// keepCharacter true the player only loses its seat; otherwise it leaves every list, a
        /// local bot returns its id and name to the pools, and a local human's input is released.
        /// </summary>
        public virtual void Leave(IGameRoomPlayer player, bool keepCharacter)
        {
            Player playerObject = player as Player;
            Group  group        = groups.Find((g) => g.id == player.GroupId);

            // Captured before it is cleared so it can be handed to _RejoinReplacedPlayer.
            PlayerSlot slot = playerObject.Slot;
            if (slot != null)
            {
                slot.player    = null;
                playerObject.Slot = null;
            }

            if (OnPlayerLeave != null)
                OnPlayerLeave(player, keepCharacter);

            // Only late joiners that pushed a bot out have an entry; the bot gets the seat back.
            if (replacementTable.ContainsKey(playerObject))
            {
                _RejoinReplacedPlayer(replacementTable[playerObject], slot);
                replacementTable.Remove(playerObject);
                ((Player)player).IsLateJoiner = false;
            }

            if (!keepCharacter)
            {
                GameManagers.Characters.DeatchFromPlayer(player);

                // Bots are kept in group.bots and humans in group.players, so removal has to check
                // which list holds the player.
                if (playerObject.IsBot())
                {
                    botPlayerCount--;
                    group.bots.Remove(playerObject);

                    if (group == _localGroup)
                    {
                        _botIdPool.Release(playerObject.Description.localId);
                        _botNames.Add(playerObject.Description.name);
                    }
                }
                else
                {
                    group.players.Remove(playerObject);
                }

                players.Remove(playerObject);

                // Input is released only if no other human entry in the group still uses this
                // localId, as during a faction change in JoinRequest where the new entry exists
                // before the old one leaves.
                if (player.GroupId == _localGroup.id && player.Description.aiLevel == 0)
                {
                    IGameRoomPlayer copyGroupPlayer = group.players.Find(p => p.Description.localId == player.Description.localId);
                    if (copyGroupPlayer == null)
                    {
                        InputManager.Instance.ResetInputPlayer(player.Description.localId);
                    }
                }
            }

            Debug.LogWarningFormat("Removing player g:{0} i:{1} f:{2}", playerObject.GroupId, playerObject.Description.localId, playerObject.Faction);
        }

        /// <summary>
        /// Seatless players are ignored, and the event fires only on an actual change.
        /// </summary>
        public virtual void SetPlayerReady(IGameRoomPlayer player, bool ready)
        {
            Player roomPlayer = player as Player;
            if (roomPlayer == null)
                return;

            if (roomPlayer.Slot == null)
                return;

            if (roomPlayer.IsReady != ready)
            {
                roomPlayer.IsReady = ready;

                if (OnPlayerReadyChange != null)
                    OnPlayerReadyChange(player);
            }
        }

        /// <summary>
        /// Seatless players are ignored; new players start with vote -1, and the event fires only
        /// on change.
        /// </summary>
        public virtual void SetPlayerVote(IGameRoomPlayer player, int option)
        {
            Player roomPlayer = player as Player;
            if (roomPlayer == null)
                return;

            if (roomPlayer.Slot == null)
                return;

            if (roomPlayer.voteOption != option)
            {
                roomPlayer.voteOption = option;

                if (OnPlayerVoteChange != null)
                    OnPlayerVoteChange(player);
            }
        }

        public PlayerSlot FindPlayerSlot(Predicate<PlayerSlot> predicate)
        {
            return slots.Find(predicate);
        }

        /// <summary>
        /// Any seatless player, bot or not, makes this false, as does any unready human. At least
        /// one ready human is needed, so an empty room gives false. Mimics are not bots by IsBot,
        /// so they count as humans here.
        /// </summary>
        public bool AreHumanPlayersReady()
        {
            bool foundHumanReady = false;

            for (int p = 0; p < players.Count; p++)
            {
                Player player = players[p];

                if (player.Slot == null)
                    return false;

                if (!player.IsBot())
                {
                    if (player.IsReady)
                    {
                        foundHumanReady = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return foundHumanReady;
        }

        /// <summary>
        /// True when every group has at least one human, and also for an empty group list.
        /// </summary>
        public bool AreGroupsPresent()
        {
            for (int g = 0; g < groups.Count; g++)
            {
                if (groups[g].players.Count == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Counts groups with no humans yet, e.g. groups with 2, 0 and 0 players give 2.
        /// </summary>
        public int GetUnassignedPlayersCount()
        {
            int count = 0;

            for (int g = 0; g < groups.Count; g++)
                count += (groups[g].players.Count == 0) ? 1 : 0;

            return count;
        }

        /// <summary>
        /// Picks a random name and removes it so live bots do not share one; the pool must not be
        /// empty.
        /// </summary>
        public string CreateBotName()
        {
            int botId = UnityEngine.Random.Range(0, _botNames.Count);
            string botName = _botNames[botId];
            _botNames.RemoveAt(botId);

            return botName;
        }

        /// <summary>
        /// Falls back to the local group's moniker when no group has the given id, which is the
        /// usual case for the default -1.
        /// </summary>
        public string CreatePlayerName(int groupId = -1)
        {
            for (int g = groups.Count - 1; g >= 0; g--)
            {
                if (groups[g].id == groupId)
                    return groups[g].moniker;
            }

            return _localGroup.moniker;
        }

        /// <summary>
        /// Depends only on the seat id, which is why _SwapPlayerSlots recolours both occupants.
        /// </summary>
        private Color _GetSlotColor(Player player, int slotId)
        {
            return slotColors.colors[slotId];
        }

        private Group _localGroup;
        /// <summary>
        /// Replaced by ConfigureSlots; AddGroup draws internal ids from it and RemoveGroup gives
        /// them back.
        /// </summary>
        private IdList _groupIds = new IdList();

        /// <summary>
        /// Raised when a bot is added by _AddPlayerToMasterRoom or _AddPlayer, lowered in Leave
        /// when the bot leaves for good.
        /// </summary>
        [HideInInspector]
        public int botPlayerCount;

        /// <summary>
        /// Supplies localId for bots created in _AddPlayerToMasterRoom; local bots give theirs back
        /// in Leave.
        /// </summary>
        private IdentifierPool _botIdPool = new IdentifierPool(10, 8, 8);
        public List<string> _botNames = new List<string>();

        /// <summary>
        /// Picks a seat for a new player, places it, registers it in the lists and binds it;
        /// returns null when no seat fits. A local human takes the first seat of its faction that
        /// is empty or holds a non-late bot in a normal seat. Other players use predicate v, and
        /// bots first try a free bot-only seat.
        /// </summary>
        protected Player _AddPlayerToMasterRoom(PlayerDescription description, PlayerFaction faction, Group group, bool ready, CharacterDescription characterDescription, CustomizationConfig customization, bool lateJoin)
        {
            Player player          = new Player(description, group.id, ready, lateJoin);
            Player copyTargetPlayer = null;

            PlayerSlot slot = null;

            if (description.aiLevel == 0 && group.id == _localGroup.id)
            {
                // Runs one step past the end so that reaching Count returns null when no seat
                // matched.
                for (int i = 0; i <= slots.Count; i++)
                {
                    if (i == slots.Count)
                        return null;

                    if (faction == slots[i].Slot.Faction)
                    {
                        slot = slots[i];

                        if (slot.player == null)
                            break;

                        // Seats held by humans or late-joining bots, or flagged bot-only, are
                        // passed over.
                        if (slot.player.IsLateJoiner ||!slot.player.IsBot() || slot.Slot.onlyForBots)
                            continue;

                        if (_localGroup == null || _localGroup.bots == null)
                            break;

                        copyTargetPlayer = slot.player;

                        if (copyTargetPlayer == null)
                            break;

                        // For a late join the bot is remembered so it can get the seat back when
                        // this player leaves, or be dropped in IntegrateGroup.
                        if (lateJoin)
                        {
                            replacementTable.Add(player, copyTargetPlayer);
                        }

                        // keepCharacter follows lateJoin: a late-displaced bot keeps its character
                        // and list entries and only loses its seat.
                        Leave(copyTargetPlayer, lateJoin);
                        break;
                    }
                }
            }
            else
            {
                if (player.IsBot())
                {
                    // Bots prefer a free bot-only seat of their faction, searched from the end.
                    for (int s = slots.Count - 1; s > 0; s--)
                    {
                        if (slots[s].Slot.onlyForBots && faction == slots[s].Slot.Faction && slots[s].player == null)
                        {
                            slot = slots[s];
                            break;
                        }
                    }
                }

                // Predicate with side effects. For a human, the first qualifying seat held by a
                // bot evicts that bot during the search itself. Find and FindLast stop at the
                // first true result, so at most one bot is pushed out. For a bot, only empty seats
                // of the faction qualify.
                System.Predicate<PlayerSlot>  v = (s) =>
                                                  {
                                                      if (s != null) {
                                                          if (faction != s.Slot.Faction)
                                                              return false;
                                                      }
                                                      else
                                                          return false;
                                                      if (!player.IsBot())
                                                      {
                                                          if (s.player != null)
                                                          {
                                                              if (s.player.IsLateJoiner || !s.player.IsBot() || s.Slot.onlyForBots)
                                                                  return false;

                                                              // Without a local group bot list the seat is
                                                              // accepted and its bot is not evicted; the swap step
                                                              // below moves that bot.
                                                              if (_localGroup == null || _localGroup.bots == null)
                                                                  return true;

                                                              copyTargetPlayer = s.player;
                                                              if (copyTargetPlayer != null)
                                                              {
                                                                  if(lateJoin)
                                                                  {
                                                                      replacementTable.Add(player, copyTargetPlayer);
                                                                  }
                                                                  Leave(copyTargetPlayer, lateJoin);
                                                              }

                                                              return true;
                                                          }
                                                          else if (!s.Slot.onlyForBots)
                                                              return true;
                                                      }
                                                      else if (s.player == null && faction == s.Slot.Faction)
                                                      {
                                                          return true;
                                                      }

                                                      return false;
                                                  };

                // Bots always search from the end; humans do too unless inverseOrderForRemotes is
                // off.
                if (slot == null)
                {
                    if (!inverseOrderForRemotes && player.IsHuman())
                        slot = slots.Find(v);
                    else
                        slot = slots.FindLast(v);
                }
            }

            if (slot == null)
                return null;

            // A bot's description is given a fresh localId and name here, overwriting what the
            // caller supplied.
            if (player.IsBot())
            {
                description.localId = _botIdPool.Get();
                description.name     = CreateBotName();
            }

            // _SwapPlayerSlots exchanges occupants and the new player is still bound to slot
            // afterwards. So this step moves any bot left in the chosen seat into the first free
            // normal seat of the faction (for local humans) or the last free seat (for everyone
            // else). When both seats are empty, the step only raises OnSlotSwap.
            if (group.id == LocalGroupId() && !player.IsBot())
            {
                PlayerSlot firstAvailableSlot = slots.Find(s => s.player == null && s.Slot.Faction == faction && !s.Slot.onlyForBots);
                if (firstAvailableSlot == null)
                    return null;

                if (firstAvailableSlot != slot)
                    _SwapPlayerSlots(firstAvailableSlot, slot);
            }
            else
            {
                PlayerSlot lastAvailableSlot = slots.FindLast(s => s.player == null && s.Slot.Faction == faction);
                if (lastAvailableSlot == null)
                    return null;

                if (lastAvailableSlot != slot)
                    _SwapPlayerSlots(lastAvailableSlot, slot);
            }

            // Lists are updated only after a seat is settled, so a null return leaves the new
            // player unregistered.
            players.Add(player);

            Group finalGroup = groups.Find((g) => g.id == group.id);

            if (player.IsBot())
            {
                // A group's bot list is created on first use.
                if (finalGroup.bots == null)
                    finalGroup.bots = new List<Player>();

                finalGroup.bots.Add(player);

                botPlayerCount++;
            }
            else
            {
                finalGroup.players.Add(player);
            }

            _AddPlayerToSlot(player, slot, description, group.id, ready, characterDescription, customization);

            return player;
        }

        /// <summary>
        /// Always registers the player in players and its group, even when noSlot is set or no seat
        /// is found. The last argument goes to _FindSlaveSlot as its team filter, where a negative
        /// value accepts any team.
        /// </summary>
        protected Player _AddPlayer(PlayerDescription description, PlayerFaction faction, int groupId, bool ready, CharacterDescription characterDescription, CustomizationConfig customization, bool lateJoiner, bool noSlot, int slotId)
        {
            Player player = new Player(description, groupId, ready, lateJoiner);
            players.Add(player);

            PlayerSlot slot;
            Group      playerGroup = groups.Find((g) => g.id == groupId);
            if (!player.IsBot())
            {
                playerGroup.players.Add(player);
            }
            else
            {
                if (playerGroup.bots == null)
                    playerGroup.bots = new List<Player>();

                playerGroup.bots.Add(player);

                botPlayerCount++;
            }

            if (!noSlot)
            {
                slot = _FindSlaveSlot(faction, groupId == LocalGroupId(), player.IsBot(), slotId);
                if (slot != null)
                    _AddPlayerToSlot(player, slot, description, groupId, ready, characterDescription, customization);
            }

            return player;
        }

        /// <summary>
        /// Links player and seat both ways; the Player.Slot setter copies the seat's team and
        /// faction into the player. Colour comes from the seat id, and local humans get an input
        /// mapping for the seat's faction. Bots are marked ready, which SetPlayerReady accepts only
        /// because the seat is now set.
        /// </summary>
        protected void _AddPlayerToSlot(Player player, PlayerSlot slot, PlayerDescription description, int groupId, bool ready, CharacterDescription characterDescription, CustomizationConfig customization)
        {
            player.Slot    = slot;
            slot.player = player;

            description.color = _GetSlotColor(player, slot.id);

            if (groupId == _localGroup.id && description.aiLevel == 0)
                InputManager.Instance.AssignInputPlayer(description.localId, slot.Slot.Faction);

            GameManagers.Characters.AttachToPlayer(player, characterDescription, customization);

            Debug.LogWarningFormat("Adding player g:{0} i:{1} f:{2}", groupId, description.localId, slot.Faction);

            if (player.IsBot())
                GameManagers.Room.SetPlayerReady(player, true);
        }

        /// <summary>
        /// Exchanges the occupants of two seats in both directions; either may be empty. The moved
        /// players take the new seat's faction, team and colour, then OnSlotSwap fires.
        /// </summary>
        protected void _SwapPlayerSlots(PlayerSlot slot1, PlayerSlot slot2)
        {
            Player aux    = slot1.player;
            Player player = slot2.player;

            if (aux != null)
                aux.Slot = slot2;

            if (player != null)
                player.Slot = slot1;

            slot1.player = player;
            slot2.player = aux;

            if (slot1.player != null)
                slot1.player.Description.color = _GetSlotColor(slot1.player, slot1.id);

            if (slot2.player != null)
                slot2.player.Description.color = _GetSlotColor(slot2.player, slot2.id);

            if (OnSlotSwap != null)
                OnSlotSwap(slot1, slot2);
        }

        /// <summary>
        /// Humans need a seat of the faction that is empty or holds a non-late bot and is not
        /// bot-only. Local ones search from the front, remote ones follow inverseOrderForRemotes. A
        /// bot in the chosen seat is swapped into a free seat of the faction, leaving the chosen
        /// seat empty. Bots take the last free bot-only seat, else the last free seat of the
        /// faction. A negative teamId accepts any team, e.g. teamId 1 only looks at seats
        /// configured with team 1.
        /// </summary>
        protected PlayerSlot _FindSlaveSlot(PlayerFaction faction, bool isLocalPlayer, bool isBot, int teamId)
        {
            PlayerSlot resultSlot;
            if (!isBot)
            {
                Predicate<PlayerSlot> predicate = (s =>
                {
                    if(s.teamId == teamId || teamId < 0)
                    {
                        if ((s.player == null || (s.player.IsBot() && !s.player.IsLateJoiner)) && s.Slot.Faction == faction)
                            return !s.Slot.onlyForBots;
                    }

                    return false;
                });

                if (isLocalPlayer)
                {
                    resultSlot = slots.Find(predicate);
                    if (resultSlot.player != null)
                    {
                        PlayerSlot altSlot = slots.Find((s =>
                        {
                            if(s.teamId == teamId || teamId < 0)
                            {
                                if (s.player == null && s.Slot.Faction == faction)
                                    return true;
                            }

                            return false;
                        }));

                        _SwapPlayerSlots(resultSlot, altSlot);
                    }
                }
                else
                {
                    if (inverseOrderForRemotes)
                        resultSlot = slots.FindLast(predicate);
                    else
                        resultSlot = slots.Find(predicate);

                    if (resultSlot != null && resultSlot.player != null)
                    {
                        PlayerSlot altSlot = slots.Find((s =>
                        {
                            if(s.teamId == teamId || teamId < 0)
                            {
                                if (s.player == null)
                                    return s.Slot.Faction == faction;
                            }

                            return false;
                        }));

                        _SwapPlayerSlots(resultSlot, altSlot);
                    }
                }
            }
            else
            {
                resultSlot = slots.FindLast((s) =>
                {
                    if(s.teamId == teamId || teamId < 0)
                    {
                        if (s.player == null && s.Slot.Faction == faction)
                            return s.Slot.onlyForBots;
                    }

                    return false;
                });

                if (resultSlot == null)
                {
                    resultSlot = slots.FindLast((s) =>
                    {
                        if(s.teamId == teamId || teamId < 0)
                        {
                            if (s.player == null)
                                return s.Slot.Faction == faction;
                        }

                        return false;
                    });
                }
            }

            return resultSlot;
        }

        /// <summary>
        /// Maps a late joiner to the bot whose seat it took. Entries are added in
        /// _AddPlayerToMasterRoom and consumed either by Leave (the bot is reseated) or by
        /// IntegrateGroup (the bot is removed).
        /// </summary>
        public Dictionary<Player, Player> replacementTable = new Dictionary<Player, Player>();
        /// <summary>
        /// Reseats a displaced bot with the character and customization it kept, using its stored
        /// group and ready state. Nothing happens when the bot or its character is gone, and
        /// OnPlayerJoin fires only after a reseat.
        /// </summary>
        protected void _RejoinReplacedPlayer(Player replacedPlayer, PlayerSlot originalSlot)
        {
            if (replacedPlayer == null) {
                return;
            }
            IPlayerCharacter playerCharacter = GameManagers.Characters.GetPlayerCharacter(replacedPlayer);
            if (playerCharacter == null) {
                return;
            }
            _AddPlayerToSlot(replacedPlayer, originalSlot, replacedPlayer.Description, replacedPlayer.GroupId, replacedPlayer.IsReady, playerCharacter.Description, playerCharacter.Customization);
            if (OnPlayerJoin != null)
                OnPlayerJoin(replacedPlayer.Description, replacedPlayer);
        }

        /// <summary>
        /// A room participant. Its faction and team mirror the last seat it was bound to, and it
        /// stays seatless until placed.
        /// </summary>
        public class Player : IGameRoomPlayer
        {
            private readonly PlayerDescription _description;
            protected        PlayerFaction     _intendedFaction;
            private          int               _intendedTeam;
            public PlayerDescription Description { get { return _description; } }

            public PlayerFaction Faction { get { return _intendedFaction; } }
            public int           TeamId  { get { return _intendedTeam; } }

            /// <summary>
            /// Mimics count as neither bot nor human, though code that only tests IsBot treats them
            /// like humans.
            /// </summary>
            public bool IsBot()
            {
                return Description.aiLevel != 0 && !_description.isMimic;
            }

            public bool IsHuman()
            {
                return Description.aiLevel == 0 && !_description.isMimic;
            }
            
            public int LocalId { get { return _description.localId; } }

            private readonly int _groupId;
            public int GroupId { get { return _groupId; } }

            /// <summary>
            /// Returns -1 while the player holds no seat.
            /// </summary>
            public int SlotId
            {
                get { return Slot != null ? Slot.id : -1; }
            }
            public bool       IsReady { get; set; }

            private PlayerSlot _slot;
            public PlayerSlot  Slot
            {
                get { return _slot; }
                // Assigning null keeps the last faction and team, so a seatless player still
                // reports where it last sat.
                set {
                    _slot = value;

                    if (_slot != null)
                    {
                        _intendedTeam = _slot.teamId;
                        _intendedFaction  = _slot.Faction;
                    }
                }
            }

            public int voteOption;
            public int Vote
            {
                get { return voteOption; }
            }

            public bool IsLateJoiner { get; set; }

            /// <summary>
            /// Starts without a seat and with vote -1. Only non-mimic players that the room reports
            /// as local get the active platform user attached.
            /// </summary>
            public Player(PlayerDescription description, int groupId, bool ready, bool lateJoiner)
            {
                _description = description;
                _groupId     = groupId;
                Slot         = null;
                voteOption   = -1;
                IsReady      = ready;
                IsLateJoiner = lateJoiner;

                if (!description.isMimic && GameManagers.Room.IsLocal(this))
                {
                    PlatformUser = GameManagers.Platform.Users.GetActiveUser();
                }
            }
            public PlatformUsers.User PlatformUser { get; set; }
        }

        /// <summary>
        /// A connected participant unit. Its id is either drawn internally or supplied by the
        /// caller (externalId). Humans and mimics go in players, bots in the bots list created on
        /// first use, and size holds the last recorded human count.
        /// </summary>
        public class Group
        {
            public int           id;
            public string        moniker;
            public int           size;
            public List<Player>  players = new List<Player>();
            public List<Player>  bots;
            public bool          externalId;
        }
    }
}
