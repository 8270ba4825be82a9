/*
 * Switch users type that adds no members to PlatformUsers.
 */
using UnityEngine;
using TalviNix.Progression;

namespace TalviNix
{
    [DisallowMultipleComponent]
    public class SwitchUsers : PlatformUsers
    {
    }
}
