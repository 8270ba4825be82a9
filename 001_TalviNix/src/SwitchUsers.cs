using UnityEngine;
using TalviNix.Shared;
using TalviNix.Events;
using TalviNix.Progression;

namespace TalviNix
{
    /// <summary>
    /// Behaviour comes from PlatformUsers only.
    /// </summary>
    [DisallowMultipleComponent]
    public class SwitchUsers : PlatformUsers
    {
    }
}
