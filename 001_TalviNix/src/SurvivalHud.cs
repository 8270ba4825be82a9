/*
 * A survival-mode HUD that adds nothing to GameHUD.
 */
using UnityEngine;

namespace TalviNix
{
    public class SurvivalHud : GameHUD
    {
    }
}
