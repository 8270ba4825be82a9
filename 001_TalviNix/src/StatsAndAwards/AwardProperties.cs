/*
 * Configures an award's text and icon, an importance multiplier, a personal-score flag, and a
 * legitimacy threshold whose inspector slider runs from 0 to 0.5.
 */
using System;
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [Serializable]
    public struct AwardProperties
    {
        public string title;
        public string description;
        public Sprite icon;
        [Range(0.0f, 0.5f)]
        public float legitimacyThreshold;
        public float importanceMultiplier;
        public bool personalScore;
    }
}
