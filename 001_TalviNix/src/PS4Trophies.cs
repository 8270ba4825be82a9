using UnityEngine;

namespace TalviNix
{
    /// <summary>
    ///     PlayStation 4 trophies.
    /// </summary>
    [DisallowMultipleComponent]
    public class PS4Trophies : PlatformAchievements
    {
    } // PS4Trophies
} // TalviNix
