using System;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// A square of the SceneGrid on the ground plane, by column x and row z.
    /// </summary>
    public struct Cell : IEquatable<Cell>
    {
        public int x;
        public int z;

        public Cell(int x, int z)
        {
            this.x = x;
            this.z = z;
        }

        /// <summary>
        /// Cells between two cells, counting a diagonal step as one.
        /// </summary>
        public int Distance(Cell other)
        {
            return Mathf.Max(Mathf.Abs(x - other.x), Mathf.Abs(z - other.z));
        }

        public bool Equals(Cell other)
        {
            return x == other.x && z == other.z;
        }

        public override bool Equals(object obj)
        {
            return obj is Cell && Equals((Cell)obj);
        }

        public override int GetHashCode()
        {
            return x * 73856093 ^ z * 19349663;
        }
    }
}
