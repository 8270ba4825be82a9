/*
 * Opens the match join menu as soon as the base MenuManager finishes Awake.
 */
using TalviNix.UI;

namespace TalviNix
{
    public class MatchJoinManager : MenuManager
    {
        protected override void Awake()
        {
            base.Awake();
            MatchJoinMenu.Show();
        }
    }
}
