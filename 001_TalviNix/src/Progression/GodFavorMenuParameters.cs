/*
 * Menu parameters carrying an ItemProvider god and a GodInteractionContext.
 */
using TalviNix.UI;

namespace TalviNix.Progression
{
    public class GodFavorMenuParameters : MenuParameters
    {
        public ItemProvider god;

        public GodInteractionContext context;
    }
}
