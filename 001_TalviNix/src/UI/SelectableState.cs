/*
 * Lists the visual states a selectable UI element can take, from enabled to muted.
 */
namespace TalviNix.UI
{
    public enum SelectableState
    {
        Enabled,
        Disabled,
        Deselected,
        Selected,
        Pressed,
        Muted
    }
}
