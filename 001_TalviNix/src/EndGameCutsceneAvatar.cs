/*
 * Empty MonoBehaviour base class shared by the end-game cutscene avatar components.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class EndGameCutsceneAvatar : MonoBehaviour
    {
    }
}
