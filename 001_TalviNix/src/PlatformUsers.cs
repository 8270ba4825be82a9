using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    ///     Platform specific users implementation. Each user should be a possible cloud saving and statistics holder, with
    ///     independently saved settings and progression.
    /// </summary>
    public class PlatformUsers : MonoBehaviour
    {
        /// <summary>
        /// Container to a user.
        /// </summary>
        public class User
        {
            /// <summary>
            /// The property is virtual so that platform users can supply their name lazily from the
            /// platform API.
            /// </summary>
            virtual public string Moniker { get; set; }
            public Texture2D Avatar { get; set; }
        } // User

        public System.Action OnUserChanged;
        protected User _activeUser = null;

        /// <summary>
        /// False in the base class, meaning that without a platform implementation there is never a
        /// ready user.
        /// </summary>
        virtual public bool IsReady ()
        {
            return false;
        }

        virtual public bool Initialize ()
        {
            return false;
        }

        virtual public User GetActiveUser ()
        {
            return _activeUser;
        }

        /// <summary>
        /// Falls back to the device name when no user is active, so there is always some display
        /// name.
        /// </summary>
        virtual public string Moniker ()
        {
            if (_activeUser != null)
                return _activeUser.Moniker;

            return SystemInfo.deviceName;
        }

        virtual public void SetRichPresence(string statusText)
        {}

        /// <summary>
        /// Null, not an empty list, means the platform has no friends support.
        /// </summary>
        virtual public List<User> GetFriendsList (bool onlineOnly, bool getAvatars)
        {
            return null;
        }

        virtual public bool IsFriend (User user)
        {
            return false;
        }

        virtual public bool SupportsFriendInvite ()
        {
            return false;
        }
            
    } // PlatformUsers
}
