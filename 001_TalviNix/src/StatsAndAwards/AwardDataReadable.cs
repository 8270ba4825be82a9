/*
 * Bundles an award's icon, title and description for display, serialised for the inspector.
 */
using System;
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [Serializable]
    public struct AwardDataReadable
    {
        public Sprite icon;
        public string title;
        public string description;
    }
}
