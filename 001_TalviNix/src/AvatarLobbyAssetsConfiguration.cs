/*
 * Holds the lobby configurations for boss and hero avatars and finds one by faction and avatar
 * type: GetPlayer sends BOSS to the bosses array and HERO to the heroes array, and each search
 * returns the first entry whose avatarType matches.
 */
using TalviNix.Progression;

using System;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "AvatarLobbyAssetsConfiguration", menuName = "TalviNix/Config/Game/AvatarLobbyAssetsConfiguration")]
    public class AvatarLobbyAssetsConfiguration : ScriptableObject
    {
        [Header("Avatars")]
        public AvatarLobbyConfiguration[] bosses;
        public AvatarLobbyConfiguration[] heroes;

        public AvatarLobbyConfiguration GetPlayer(PlayerFaction type, int avatarType)
        {
            switch (type)
            {
                case PlayerFaction.BOSS:
                    return GetBossPlayer(avatarType);

                case PlayerFaction.HERO:
                    return GetHeroPlayer(avatarType);

                // Any other faction logs an error and returns null without searching.
                default:
                    Debug.LogErrorFormat("Player Type {0} not implemented for getting avatar configuration!", type.ToString());
                    return null;
            }
        }

        public AvatarLobbyConfiguration GetBossPlayer(int avatarType)
        {
            // If two entries share an avatarType the first one wins; with no match the result is
            // null.
            return Array.Find(bosses, b=>b.avatarType == avatarType);
        }

        public AvatarLobbyConfiguration GetHeroPlayer(int avatarType)
        {
            return Array.Find(heroes, v => v.avatarType == avatarType);

        }

    }
}
