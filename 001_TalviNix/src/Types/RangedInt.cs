/*
 * Holds a serialisable pair of integer bounds, min and max.
 */
using System;

namespace TalviNix.Types
{
    [Serializable]
    public struct RangedInt
    {
        public int min;

        public int max;
    }
}
