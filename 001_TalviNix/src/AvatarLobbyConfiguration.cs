/*
 * Base lobby avatar entry keyed by avatarType; GetGeometry returns null unless a subclass
 * overrides it.
 */
using TalviNix.Progression;

using UnityEngine;

namespace TalviNix
{
    public class AvatarLobbyConfiguration : ScriptableObject
    {
        [Header("Avatar")]
        public int avatarType;

        public virtual GameObject GetGeometry(int stage, CustomizationConfig config = null)
        {
            return null;
        }
    }
}
