/*
 * Abstract Item base that adds no members of its own.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
    public abstract class Enhancement : Item
    {
    }
}
