/*
 * Keeps each faction's lobby avatar configurations in a component that survives scene loads, and
 * answers lookups by faction and avatar id. Awake publishes the instance through
 * GameManagers.Avatars and OnDestroy clears that slot, so lookups made through it only work while
 * this object exists.
 */
using System;
using TalviNix;
using TalviNix.Assets;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
    public class AvatarsDatabase : MonoBehaviour
    {
        [Serializable]
        public class FactionAvatars
        {
            public PlayerFaction faction;
            public AvatarLobbyConfiguration[] lobbyAvatars;
        }

        public FactionAvatars[] avatars;


        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            GameManagers.Avatars = this;
        }

        void OnDestroy()
        {
            GameManagers.Avatars = null;
        }

        public AvatarLobbyConfiguration[] GetAvatars(PlayerFaction faction)
        {
            // Array.Find returns the first entry for the faction, so a duplicate faction entry is
            // ignored; null comes back when no entry matches.
            var factionAvatars = Array.Find(avatars, i => i.faction == faction);

            if (factionAvatars != null)
                return factionAvatars.lobbyAvatars;

            return null;
        }

        public AvatarLobbyConfiguration GetLobbyConfig(PlayerFaction faction, int avatarId)
        {
            for (var i = 0; i < avatars.Length; i++)
            {
                if (avatars[i].faction == faction)
                {
                    // Returns from the first entry with the faction even when no avatar there
                    // matches, so any later entry for the same faction is never searched.
                    return Array.Find(avatars[i].lobbyAvatars, a => a.avatarType == avatarId);
                }
            }

            return null;
        }

        public PlayerParameters GetParameters(PlayerFaction faction, int avatarId)
        {
            return MatchMode.Parameters.GetPlayerParameters(faction, avatarId);
        }
    }
}
