/*
 * Provides the Steam user layer. Initialize records the signed-in account as the active user, or
 * without Steam a user with a nil id and the device name. Friend queries wrap Steam friends as
 * SteamPlatformUser objects carrying their SteamID, which the other Steam classes read by casting
 * users to this type.
 */
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Network;

namespace TalviNix
{
    [DisallowMultipleComponent]
    public class SteamUsers : PlatformUsers
    {
        /// <summary>
        /// User tied to a SteamID; ToString returns the numeric id, which storage uses as its pack
        /// key.
        /// </summary>
        public class SteamPlatformUser : User
        {
            public Steamworks.CSteamID SteamID { get; set; }

            public override string ToString()
            {
                return SteamID.ToString();
            }
        }

        public override bool IsReady()
        {
            return SteamManager.Initialized;
        }

        /// <summary>
        /// Always returns true, even without Steam. OnUserChanged is raised only when Steam is
        /// initialized, so the fallback user is set without notifying listeners.
        /// </summary>
        public override bool Initialize()
        {
            if (SteamManager.Initialized)
            {
                _activeUser = new SteamPlatformUser
                {
                    SteamID = Steamworks.SteamUser.GetSteamID(),
                    Moniker = Steamworks.SteamFriends.GetPersonaName()
                };
            }
            else
            {
                _activeUser = new SteamPlatformUser
                {
                    SteamID = Steamworks.CSteamID.Nil,
                    Moniker = SystemInfo.deviceName
                };
            }

            if (IsReady() && OnUserChanged != null)
            {
                OnUserChanged();
            }

            return true;
        }

        public override void SetRichPresence(string statusText)
        {
            if (SteamManager.Initialized)
            {
                Steamworks.SteamFriends.SetRichPresence("status", statusText);
            }
        }

        /// <summary>
        /// Lists immediate friends only, optionally skipping offline ones. Each friend's medium
        /// avatar is loaded into a new texture when Steam reports a non-zero image size. Without
        /// Steam the returned list is empty.
        /// </summary>
        public override List<User> GetFriendsList(bool onlineOnly, bool getAvatars)
        {
            List <User> friends = new List<User>();

            if (SteamManager.Initialized)
            {
                int friendCount = Steamworks.SteamFriends.GetFriendCount(Steamworks.EFriendFlags.k_EFriendFlagImmediate);
                byte[] pFriendAvatarData = null;
                uint avatarBufferWidth = 0;
                uint avatarBufferHeight = 0;
                uint pFriendAvatarWidth = 0;
                uint pFriendAvatarHeight = 0;

                for (int i = 0; i < friendCount; i++)
                {
                    Steamworks.CSteamID pFriendSteamID = Steamworks.SteamFriends.GetFriendByIndex(i, Steamworks.EFriendFlags.k_EFriendFlagImmediate);
                    if (onlineOnly && Steamworks.SteamFriends.GetFriendPersonaState(pFriendSteamID) == Steamworks.EPersonaState.k_EPersonaStateOffline)
                    {
                        continue;
                    }

                    string pFriendName = Steamworks.SteamFriends.GetFriendPersonaName(pFriendSteamID);
                    SteamPlatformUser user = new SteamPlatformUser
                    {
                        SteamID         = pFriendSteamID,
                        Moniker         = pFriendName
                    };

                    int friendAvatarHandle = Steamworks.SteamFriends.GetMediumFriendAvatar(pFriendSteamID);
                    if (Steamworks.SteamUtils.GetImageSize(friendAvatarHandle, out pFriendAvatarWidth, out pFriendAvatarHeight) && pFriendAvatarWidth > 0 && pFriendAvatarHeight > 0)
                    {
                        // The pixel buffer is reused while consecutive avatars share dimensions.
                        // For example, a run of 64×64 avatars allocates a single 64*64*4 =
                        // 16384-byte buffer.
                        if (avatarBufferWidth != pFriendAvatarWidth || avatarBufferHeight != pFriendAvatarHeight)
                        {
                            // Account for RGBA
                            pFriendAvatarData = new byte[pFriendAvatarWidth * pFriendAvatarHeight * 4];
                            avatarBufferWidth = pFriendAvatarWidth;
                            avatarBufferHeight = pFriendAvatarHeight;
                        }

                        if (Steamworks.SteamUtils.GetImageRGBA(friendAvatarHandle, pFriendAvatarData, (int)(pFriendAvatarWidth * pFriendAvatarHeight * 4)))
                        {
                            // Each friend gets their own texture. LoadRawTextureData copies the
                            // bytes, so refilling the buffer for the next friend does not change
                            // this avatar.
                            user.Avatar = new Texture2D((int)pFriendAvatarWidth, (int)pFriendAvatarHeight, TextureFormat.RGBA32, false, true);
                            user.Avatar.LoadRawTextureData(pFriendAvatarData);
                            user.Avatar.Apply();
                        }
                    }

                    // Friends without a usable avatar are still added, with no texture set.
                    friends.Add(user);
                }
            }

            return friends;
        }

        public override bool SupportsFriendInvite()
        {
            return true;
        }

        /// <summary>
        /// Returns false without Steam or for users that are not Steam users. Otherwise only a full
        /// friend relationship counts.
        /// </summary>
        public override bool IsFriend(User user)
        {
            if (!SteamManager.Initialized)
            {
                return false;
            }

            SteamPlatformUser   steamUser = user as SteamPlatformUser;
            if (steamUser == null)
            {
                Debug.LogError("[SteamNetwork] Invalid steam user handle for friend check");
                return false;
            }

            return Steamworks.SteamFriends.GetFriendRelationship(steamUser.SteamID) == Steamworks.EFriendRelationship.k_EFriendRelationshipFriend;
        }
    }
}
