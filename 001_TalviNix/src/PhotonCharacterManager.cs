/*
 * Bridges the local CharacterManager to a Bolt network session. Most public calls forward straight
 * to that sibling component. The networked part is a round trip: a local character change goes to
 * the server as a CharacterChangeEvent, the server checks it against the sender's group, and then
 * rebroadcasts it to every peer as a CharacterUpdateEvent that each peer applies. On the server,
 * SpawnPlayerEntity also instantiates a PhotonPlayerEntity for each character and hands control to
 * the owning connection. The _photonPlayers list and the _attachedPhotonPlayers counter are shared
 * spawn state that DestroyCharacters resets between rounds.
 */
using System.Collections.Generic;
using Bolt;
using Bolt.Utils;
using UdpKit;
using UnityEngine;
using TalviNix.Progression;

namespace TalviNix
{
    public class PhotonCharacterManager : Bolt.GlobalEventListener, ICharacterManager
    {
        /// <summary>
        /// Sibling component on the same GameObject, fetched in Awake. Every forwarding method
        /// below depends on it, so Awake must run before any of them.
        /// </summary>
        private CharacterManager _characterManager;
        /// <summary>
        /// Invoked by UpdateAttachedPlayers once the attachment count reaches the room's player
        /// count.
        /// </summary>
        private System.Action _charactersSpawned;
        /// <summary>
        /// Counts UpdateAttachedPlayers calls since the last DestroyCharacters.
        /// </summary>
        private int _attachedPhotonPlayers;

        /// <summary>
        /// Network player entities known to this peer. RegisterPhotonPlayer and EntityAttached fill
        /// it, and it is searched by room player when linking or detaching.
        /// </summary>
        List<PhotonPlayerEntity> _photonPlayers = new List<PhotonPlayerEntity>();

        private void Awake()
        {
            _characterManager = GetComponent<CharacterManager>();
            // Every character change from the local manager becomes a network event; see
            // _OnCharacterChange.
            _characterManager.OnCharacterChange += _OnCharacterChange;
            // Publishes this component as the global character manager; OnDestroy clears it again.
            GameManagers.Characters = this;
        }

        private void Start()
        {
            // Subscribed in Start rather than Awake, so GameManagers.Match must already be set
            // when Start runs.
            GameManagers.Match.OnStateChanged += _OnMatchStateChange;
        }

        private void OnDestroy()
        {
            GameManagers.Characters = null;
        }

        public PlayableCharacterDescription[] GetAllPlayableCharacters(PlayerFaction faction, int aiLevel, System.Predicate<PlayableCharacterDescription> extraPredicate = null)
        {
            return _characterManager.GetAllPlayableCharacters(faction, aiLevel, extraPredicate);
        }

        public CharacterDescription CreateDescription(PlayerFaction faction, int aiLevel = 0)
        {
            return _characterManager.CreateDescription(faction, aiLevel);
        }

        public IPlayerCharacter AttachToPlayer(IGameRoomPlayer player, CharacterDescription description, CustomizationConfig customization)
        {
            return _characterManager.AddCharacter(player, description, customization);
        }

        public void DeatchFromPlayer(IGameRoomPlayer player)
        {
            _DetachCharacter(player);
        }

        public IPlayerCharacter GetPlayerCharacter(IGameRoomPlayer player)
        {
            return _characterManager.GetPlayerCharacter(player);
        }

        public void LoadCharacter(IPlayerCharacter character, System.Action onReady)
        {
            _characterManager.LoadCharacter(character, onReady);
        }

        public void PreloadAvatar(PlayerFaction faction, int avatarId)
        {
            _characterManager.PreloadAvatar(faction, avatarId);
        }

        public void ChangeAvatar(IGameRoomPlayer player, bool forward, System.Func<FactionAvatar, CustomizationConfig> CustomizationProvider)
        {
            _characterManager.ChangeAvatar(player, forward, CustomizationProvider);
        }

        public void ChangeGadget(IGameRoomPlayer player, bool forward)
        {
            _characterManager.ChangeGadget(player, forward);
        }

        public void SpawnCharacters()
        {
            // SpawnPlayerEntity is passed as the per-character callback, so each spawned
            // PlayerEntity gets its network entity.
            _characterManager.SpawnCharacters(SpawnPlayerEntity);
        }

        public void SpawnCharacter(IGameRoomPlayer player, AvatarConfigurationOverride configOverride, System.Action<PlayerEntity> callback)
        {
            _characterManager.SpawnCharacter(player, configOverride, callback);
        }

        public void DestroyCharacters()
        {
            _characterManager.DestroyCharacters();

            // Only the server destroys the networked PhotonPlayerEntity objects. Every peer then
            // clears its list and resets the counter, so the next spawn round counts attachments
            // from zero.
            if (BoltNetwork.IsServer)
            {
                _RemovePlayerEntities();
            }

            _photonPlayers.Clear();
            _attachedPhotonPlayers = 0;
        }

        public void RegisterAvatarChangeCallback(CharacterChangeHandler callback)
        {
            _characterManager.OnAvatarChange += callback;
        }

        public void UnregisterAvatarChangeCallback(CharacterChangeHandler callback)
        {
            _characterManager.OnAvatarChange -= callback;
        }

        public void RegisterGadgetChangeCallback(CharacterChangeHandler callback)
        {
            _characterManager.OnGadgetChange += callback;
        }

        public void UnregisterGadgetChangeCallback(CharacterChangeHandler callback)
        {
            _characterManager.OnGadgetChange -= callback;
        }

        public void RegisterPlayerCharactersSpawnedCallback(System.Action callback)
        {
            _charactersSpawned += callback;
        }

        public void UnregisterPlayerCharactersSpawnedCallback(System.Action callback)
        {
            _charactersSpawned -= callback;
        }

        public void RegisterCharacterNotificationReceiver(ICharacterNotificationReceiver receiver)
        {
            // The receiver list is held directly by CharacterManager; this only adds to it.
            _characterManager.characterNotificationReceivers.Add(receiver);
        }

        public void UnregisterCharacterNotificationReceiver(ICharacterNotificationReceiver receiver)
        {
            _characterManager.characterNotificationReceivers.Remove(receiver);
        }

        public void RegisterPhotonPlayer(PhotonPlayerEntity playerEntity)
        {
            // The same entity can also arrive through EntityAttached; nothing here checks for an
            // existing entry.
            _photonPlayers.Add(playerEntity);
        }

        public void UpdateAttachedPlayers()
        {
            _attachedPhotonPlayers++;
            // The callback fires only when the count equals the room's player count exactly.
            // Example: with 4 players it fires on the 4th call, and a 5th call before
            // DestroyCharacters would not fire it again.
            if (_attachedPhotonPlayers == GameManagers.Room.GetPlayerCount(false))
            {
                if (_charactersSpawned != null)
                {
                    _charactersSpawned();
                }
            }
        }

        private void _OnMatchStateChange(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.SETUP:
                    break;
                case MatchManager.State.END:
                    break;
                default:
                    break;
            }
        }

        private void _OnCharacterChange(IPlayerCharacter playerCharacter, CharacterDescription newDescription, CustomizationConfig cusCfg)
        {
            // Sent reliably and in order to the server only. This peer applies its own change only
            // when the server's CharacterUpdateEvent comes back (see the two OnEvent handlers).
            CharacterChangeEvent evnt = CharacterChangeEvent.Create(Bolt.GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
            // Group id plus local id identify the player on every peer; the update handler
            // searches the room for this pair.
            evnt.GroupId = playerCharacter.RoomPlayer.GroupId;
            evnt.LocalId = playerCharacter.RoomPlayer.Description.localId;
            evnt.Character = new CharacterDescriptionToken()
            {
                avatarId = newDescription.avatarId,
                gadgetId = newDescription.gadgetId,
                abilityFlags = newDescription.abilityFlags,
            };
            CustomizationConfig customizationConfig;
            // An explicit customization is used as given and copied into the token through a
            // cloned array.
            if (cusCfg != null)
            {
                customizationConfig = cusCfg;
                evnt.Customization = new CustomizationConfigToken()
                {
                    elementIds = BoltUtils.CloneArray(customizationConfig.elementIds)
                };
            }
            else
            {
                // Without an explicit customization, the progression manager's current config for
                // the player's faction and new avatar is used. Non-human players send an empty id
                // list instead of its ids.
                customizationConfig = ProgressionManager.GetCurrentConfig(playerCharacter.RoomPlayer.Faction, newDescription.avatarId);
                evnt.Customization = new CustomizationConfigToken()
                {
                    elementIds = playerCharacter.RoomPlayer.IsHuman() ? BoltUtils.CloneArray(customizationConfig.elementIds) : new int[0]
                };
            }
            evnt.Send();
        }

        public void SpawnPlayerEntity(PlayerEntity playerEntity)
        {
            // Runs on every peer, before the server-only part.
            Entity.SetInitialize(playerEntity.gameObject, false);

            if (BoltNetwork.IsServer)
            {
                SpawnPoint spawnPoint = GameManagers.Match.Mode.GetStartSpawnPoint(playerEntity);
                // With no spawn point the method logs and returns. This also skips linking the
                // PhotonPlayerEntity at the end.
                if (spawnPoint == null)
                {
                    Debug.LogErrorFormat("Server: Could not get a spawn point for player {0} id {1}",
                        playerEntity.character.RoomPlayer.Faction, playerEntity.character.RoomPlayer.Description.localId);
                    return;
                }

                EntityIdentity.Attach(playerEntity.gameObject);

                // The token carries the PlayerEntity's id and the player's group and local ids,
                // the latter two narrowed to short.
                PlayerSpawnProtocolToken token = new PlayerSpawnProtocolToken()
                {
                    entityId = playerEntity.Id.Value,
                    groupId = (short)playerEntity.character.RoomPlayer.GroupId,
                    localId = (short)playerEntity.character.RoomPlayer.Description.localId
                };

                BoltEntity entity = BoltNetwork.Instantiate(BoltPrefabs.PhotonPlayerEntity,
                    token, spawnPoint.transform.position, spawnPoint.transform.rotation);

                // A controlled hero's facing direction starts as its transform's forward vector.
                if (playerEntity.isController && playerEntity.character.RoomPlayer.Faction == PlayerFaction.HERO)
                {
                    HeroController heroController = HeroController.Get(playerEntity.character);
                    if (heroController)
                    {
                        heroController.Direction = heroController.transform.forward;
                    }
                }

                // The server takes control of a local player's entity. Otherwise, every connection
                // whose accept token carries the player's group id is given control.
                if (GameManagers.Room.IsLocal(playerEntity.character.RoomPlayer))
                {
                    entity.TakeControl();
                }
                else
                {
                    foreach (BoltConnection conn in BoltNetwork.Connections)
                        if ((conn.AcceptToken as ServerAcceptToken).groupId == playerEntity.character.RoomPlayer.GroupId)
                            entity.AssignControl(conn);
                }
            }

            // Runs on all peers. If no PhotonPlayerEntity for this room player has been registered
            // yet, no link is made.
            PhotonPlayerEntity photonEntity = _photonPlayers.Find(p => p.roomPlayer == playerEntity.character.RoomPlayer);
            if (photonEntity)
            {
                photonEntity.SetPlayer(playerEntity);
            }
        }

        private void _DetachCharacter(IGameRoomPlayer player)
        {
            _characterManager.RemoveCharacter(player);

            if (BoltNetwork.IsServer)
            {
                // Server only: the entry is removed from the list before the network object is
                // destroyed, so later lookups cannot return it.
                int photonPlayerIdx = _photonPlayers.FindIndex(p => p.roomPlayer == player);
                if (photonPlayerIdx != -1)
                {
                    PhotonPlayerEntity toBeRemoved = _photonPlayers[photonPlayerIdx];
                    _photonPlayers.RemoveAt(photonPlayerIdx);
                    BoltNetwork.Destroy(toBeRemoved.gameObject);
                }
            }
        }

        public override void EntityAttached(BoltEntity entity)
        {
            base.EntityAttached(entity);
            // Bolt calls this for every attached entity; only those carrying a PhotonPlayerEntity
            // are tracked.
            PhotonPlayerEntity photonEntity = entity.GetComponent<PhotonPlayerEntity>();
            if (photonEntity)
            {
                _photonPlayers.Add(photonEntity);
            }
        }

        private void _RemovePlayerEntities()
        {
            // The list itself is left intact here; DestroyCharacters clears it afterwards.
            foreach (var photonPlayer in _photonPlayers)
            {
                BoltNetwork.Destroy(photonPlayer.gameObject);
            }
        }

        public override void OnEvent(CharacterChangeEvent evnt)
        {
            base.OnEvent(evnt);

            if (BoltNetwork.IsServer)
            {
                if (evnt.Character == null)
                {
                    Debug.LogError("Server: CharacterChange event has no character description token!");
                    return;
                }

                if (!(evnt.Character is CharacterDescriptionToken))
                {
                    Debug.LogError("Server: CharacterChange event has incorrect character description token type!");
                    return;
                }

                // A null RaisedBy means the server raised the event itself, so no ownership check
                // is made. Otherwise the sender's accept token must carry the event's GroupId.
                if (evnt.RaisedBy != null)
                {
                    ServerAcceptToken senderToken = evnt.RaisedBy.AcceptToken as ServerAcceptToken;
                    if (senderToken == null || senderToken.groupId != evnt.GroupId)
                    {
                        Debug.LogError("Server: CharacterChange event sent for a player not owned by the sender!");
                        return;
                    }
                }

                // Rebroadcast to everyone, the server included, with the tokens passed through
                // unchanged; each peer then applies the change in the handler below.
                CharacterUpdateEvent updateEvent = CharacterUpdateEvent.Create(Bolt.GlobalTargets.Everyone);
                updateEvent.GroupId = evnt.GroupId;
                updateEvent.LocalId = evnt.LocalId;
                updateEvent.Character = evnt.Character;
                updateEvent.Customization = evnt.Customization;
                updateEvent.Send();
            }
        }

        public override void OnEvent(CharacterUpdateEvent evnt)
        {
            base.OnEvent(evnt);

            // Each token is checked for null and for type before use; any failure logs and drops
            // the event.
            if (evnt.Character == null)
            {
                Debug.LogError("Events: CharacterUpdate event has no character description token!");
                return;
            }

            CharacterDescriptionToken characterDescToken = evnt.Character as CharacterDescriptionToken;
            if (characterDescToken == null)
            {
                Debug.LogError("Events: CharacterUpdate event has incorrect character description token type!");
                return;
            }

            if (evnt.Customization == null)
            {
                Debug.LogError("Events: CharacterUpdate event has no character customization token!");
                return;
            }

            CustomizationConfigToken cusCfgToken = evnt.Customization as CustomizationConfigToken;
            if (cusCfgToken == null)
            {
                Debug.LogError("Events: CharacterUpdate event has incorrect character customization token type!");
                return;
            }

            IGameRoomPlayer player = GameManagers.Room.FindPlayer(p => p.GroupId == evnt.GroupId && p.Description.localId == evnt.LocalId);
            if (player == null)
            {
                Debug.LogErrorFormat("Events: Cannot find player with group id {0} and local id {1}!", evnt.GroupId, evnt.LocalId);
                return;
            }

            IPlayerCharacter playerCharacter = _characterManager.GetPlayerCharacter(player);
            // A player found in the room but without a character is ignored without logging.
            if (playerCharacter != null)
            {
                _characterManager.SetCharacterData(playerCharacter, characterDescToken, cusCfgToken);
            }
        }
    }
}
