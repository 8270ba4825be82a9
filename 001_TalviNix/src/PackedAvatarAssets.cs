/*
 * A serializable PackedAsset that also records the avatar type it belongs to.
 */
using System;
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    [Serializable]
    public class PackedAvatarAssets : PackedAsset
    {
        public int avatarType;
    }
}
