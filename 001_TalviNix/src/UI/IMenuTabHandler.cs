/*
 * Exposes a menu's selected tab index and a flag that freezes selection.
 */
namespace TalviNix.UI
{
    public interface IMenuTabHandler
    {
        int SelectedTabIdx { get; }
        bool FreezeSelection { get; set; }
    }
}
