/*
 * Empty subclass of the end-game cutscene avatar that adds no members.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class EndGameCutsceneAvatar_Boss : EndGameCutsceneAvatar
    {
    }
}
