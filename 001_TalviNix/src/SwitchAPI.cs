/*
 * Switch platform API whose initialization always reports success.
 */
using UnityEngine;
using TalviNix.Network;

namespace TalviNix
{
    [DisallowMultipleComponent]
    public class SwitchAPI : PlatformAPI
    {
        public override bool Initialize()
        {
            return true;
        }
    }
}
