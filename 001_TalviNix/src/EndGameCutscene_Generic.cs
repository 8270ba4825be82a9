/*
 * Plays the base end-game sequence without placing any models.
 */
using TalviNix.Progression;
using TalviNix.Utils;
using TalviNix.UI;

namespace TalviNix
{
    public class EndGameCutscene_Generic : EndGameCutscene
    {
        protected override void Presetup()
        {
        }
    }
}
