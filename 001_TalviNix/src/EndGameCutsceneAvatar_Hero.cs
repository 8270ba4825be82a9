/*
 * Hero end-game avatar that exposes the transform the heroes-win cutscene attaches its trail to.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class EndGameCutsceneAvatar_Hero : EndGameCutsceneAvatar
    {
        [Header("Trail")]
        public Transform trailParent;
    }
}
