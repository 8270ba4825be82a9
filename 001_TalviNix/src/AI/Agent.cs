/*
 * Empty MonoBehaviour component in the AI namespace, with no members.
 */
using UnityEngine;

namespace TalviNix.AI
{
    public class Agent : MonoBehaviour
    {
    }
}
