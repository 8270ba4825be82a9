/*
 * Declares an empty component with no fields or methods.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;

namespace TalviNix
{
    public class SwitchInputMapper : MonoBehaviour
    {
    }
}
