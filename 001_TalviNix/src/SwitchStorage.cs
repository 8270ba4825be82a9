/*
 * Switch storage type with no members of its own, so all behavior comes from PlatformStorage.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using TalviNix.Utils;
using TalviNix.Progression;
using TalviNix.Serialization;

namespace TalviNix
{
    [DisallowMultipleComponent]
    public class SwitchStorage : PlatformStorage
    {
    }
}
