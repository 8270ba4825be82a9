/*
 * Declares a menu tab with an index and a parent handler, plus setup, reset, close and highlight
 * hooks.
 */
namespace TalviNix.UI
{
    public interface IMenuTab
    {
        int TabIdx { get; }
        IMenuTabHandler ParentMenu { get; set; }
        void Setup(int tabIdx);
        void OnResetTab();
        void OnCloseParentMenu(bool discardChanges);
        void SetHighlight(bool hlState);
    }
}
