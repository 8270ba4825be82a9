/*
 * Pairs an emote's icon sprite with its localised string, serialised for the inspector.
 */
using System;
using UnityEngine;

namespace TalviNix.UI
{
    [Serializable]
    public struct EmoteData
    {
        public Sprite icon;
        public string localisedString;
    }
}
