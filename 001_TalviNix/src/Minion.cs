/*
 * Declares Minion as a BaseMinion subclass that adds no members.
 */
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace TalviNix
{
    public class Minion : BaseMinion
    {
    }
}
