using UnityEngine;
using TalviNix.UI;
using System.Collections.Generic;
using System;

namespace TalviNix
{
    /// <summary>
    /// Entity of a player avatar.
    /// Keeps lookups from ids and room players to their player entities.
    /// </summary>
    public class PlayerEntity : Entity
    {
        /// <summary>
        /// If encounter with a boss character type, stores reference to singly managed entity.
        /// </summary>
        public static PlayerEntity bossPlayer;
        /// <summary>
        /// Searched linearly by room player lookups; the boss is checked separately.
        /// </summary>
        public static List<PlayerEntity> allHeroPlayers = new List<PlayerEntity>();

        private static PlayerEntity _playerInstance = null;

        /// <summary>
        /// The player entity that was last started as controller.
        /// </summary>
        public static PlayerEntity Instance
        {
            get
            {
                return _playerInstance;
            }
        }

        private AvatarState _avatarState;

        /// <summary>
        /// The avatar state that holds the data of the player on the network.
        /// </summary>
        public AvatarState AvatarState
        {
            get
            {
                if (_avatarState == null)
                {
                    _avatarState = GetComponent<AvatarState>();
                }
                return _avatarState;
            }
        }

        private Rigidbody _rigidbody;
        public Rigidbody Rigidbody
        {
            get
            {
                if (_rigidbody == null)
                {
                    _rigidbody = GetComponent<Rigidbody>();
                }
                return _rigidbody;
            }
        }

        /// <summary>
        /// Keyed by group and local id packed into one value.
        /// </summary>
        private static Dictionary<ulong, PlayerEntity> _playerEntityCache;

        /// <summary>
        /// Keyed by entity id value.
        /// </summary>
        private static Dictionary<uint, PlayerEntity> _playerEntityOwnerIdCache;

        /// <summary>
        /// Converts a player identity to an unique id.
        /// </summary>
        public static ulong _GetId(int groupId, int localId)
        {
            // Example: group 2, local 5 gives 0x0000000200000005.
            long a = ((long)groupId) << 32;
            // A negative local id sign-extends and would overwrite the group bits.
            ulong b = (ulong)localId;
            return (ulong)a | b;
        }

        /// <summary>
        /// Returns the player entity of the room player with the given group and local id.
        /// </summary>
        public static PlayerEntity GetPlayerEntity(int groupId, int localId)
        {
            if (_playerEntityCache == null)
            {
                _playerEntityCache = new Dictionary<ulong, PlayerEntity>();
            }

            var id = _GetId(groupId, localId);
            PlayerEntity pe = null;
            // A cached but destroyed entity compares equal to null, so it falls through to a fresh
            // search.
            if (_playerEntityCache.TryGetValue(id, out pe) && pe != null)
            {
                return pe;
            }
            if (GameManagers.Room != null)
            {
                var player = GameManagers.Room.FindPlayer(pl => pl.GroupId == groupId && pl.Description.localId == localId);
                if (player != null)
                {
                    var entity = GetPlayerEntity(player);
                    if (entity != null)
                    {
                        // Only found entities are cached; misses are searched again next time.
                        _playerEntityCache[id] = entity;
                        return entity;
                    }
                }
            }
            return null;
        }


        public static void RemoveFromCache(PlayerEntity entity)
        {
            if (_playerEntityCache != null && entity != null)
            {
                // Without a room player the group key cannot be built, so that entry may remain.
                if (entity.character != null && entity.character.RoomPlayer != null)
                {
                    _playerEntityCache.Remove(_GetId(entity.character.RoomPlayer.GroupId, entity.character.RoomPlayer.Description.localId));
                }
            }
            if (_playerEntityOwnerIdCache != null && entity != null)
            {
                _playerEntityOwnerIdCache.Remove(entity.Id.Value);
            }
        }


        /// <summary>
        /// Returns the player entity with the given entity id, using a cache of earlier lookups.
        /// Returns null if none is found.
        /// </summary>
        public static PlayerEntity GetPlayerEntity(EntityId instanceId)
        {
            // Boss is checked first and never cached.
            if (bossPlayer && instanceId == bossPlayer.Id)
            {
                return bossPlayer;
            }
            if (_playerEntityOwnerIdCache == null)
            {
                _playerEntityOwnerIdCache = new Dictionary<uint, PlayerEntity>();
            }
            PlayerEntity pe = null;
            if (_playerEntityOwnerIdCache.TryGetValue(instanceId.Value, out pe) && pe != null)
            {
                return pe;
            }
            pe = FindEntityObject<PlayerEntity>(instanceId);
            if (pe != null)
            {
                _playerEntityOwnerIdCache[instanceId.Value] = pe;
            }
            return pe;
        }


        /// <summary>
        /// Returns the player entity of the given room player.
        /// </summary>
        public static PlayerEntity GetPlayerEntity(IGameRoomPlayer roomPlayer)
        {
            if (bossPlayer && roomPlayer == bossPlayer.character.RoomPlayer)
            {
                return bossPlayer;
            }
            for (int i = 0; i < allHeroPlayers.Count; i++)
            {
                if (allHeroPlayers[i].character.RoomPlayer == roomPlayer)
                {
                    return allHeroPlayers[i];
                }
            }

            return null;
        }


        public override void OnStartController()
        {
            // The most recently started controller wins.
            _playerInstance = this;
        }


        public virtual void OnDestroy()
        {
            // Cleared only if this entity still holds the slot, so a newer controller is not lost.
            if (_playerInstance == this)
            {
                _playerInstance = null;
            }
        }


        /// <summary>
        /// Sets the player character of this entity.
        /// </summary>
        private void SetCharacter(IPlayerCharacter character)
        {
            this.character = character;
        }


        public void ActivateActor(Actor actor)
        {
            throw new Exception("Method not updated!");
        }


        /// <summary>
        /// The player character represented by this entity.
        /// </summary>
        public IPlayerCharacter character;
    }
}
