/*
 * Serializable pairing of a god's id with a favor amount.
 */
using System;
using UnityEngine;

namespace TalviNix.Progression
{
    [Serializable]
    public class GodProgress
    {
        public Int32 godId;
        public Int32 favor;
    }
}
