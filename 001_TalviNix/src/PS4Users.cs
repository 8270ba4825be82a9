using UnityEngine;
#if (UNITY_PS4 == true) && (UNITY_EDITOR == false)
using UnityEngine.PS4;
using UnityEngine.PS4.VR;
#endif

namespace TalviNix
{
    /// <summary>
    ///     PlayStation 4 implementation of platform specific Users management. Because PS4 doesn't support multiple Sony accounts, current
    ///     account is the user.
    /// </summary>
    [DisallowMultipleComponent]
    public class PS4Users : PlatformUsers
    {
        /// <summary>
        /// Available colors for slots.
        /// </summary>
        public ColorsList slotColorList;

        /// <summary>
        /// Time in seconds before verified accounts expire.
        /// </summary>
        public float verifiedAccountsExpireTime = 3600;

    } // PS4Users
} // TalviNix
