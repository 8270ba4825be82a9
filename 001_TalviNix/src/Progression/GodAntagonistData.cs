/*
 * Pairs an antagonist id with an extra win ratio whose inspector slider runs from 0 to 1.
 */
using System;
using UnityEngine;

namespace TalviNix.Progression
{
    [Serializable]
    public struct GodAntagonistData
    {
        public int antagonistId;
        [Range(0.0f, 1.0f)]
        public float extraWinRatio;
    }
}
