/*
 * Lists navigation states, idle, highlight and collapsed, numbered from zero in that order.
 */
namespace TalviNix.Utils
{
    public enum NavigationState
    {
        IDLE,
        HIGHLIGHT,
        COLLAPSED
    }
}
