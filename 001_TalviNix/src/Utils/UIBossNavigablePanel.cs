/*
 * On Awake, after the base Awake, registers the single character element with the navigable panel
 * and gives it id 0 from BossPanels.
 */
namespace TalviNix.Utils
{
    public class UIBossNavigablePanel : UIPlayerNavigablePanel
    {
        public enum BossPanels
        {
            CHARACTER = 0
        }

        public UIPlayerNavigableElement characterPanel;

        protected override void Awake()
        {
            base.Awake();

            RegisterNavigableElement(characterPanel);

            characterPanel.Id = (int) BossPanels.CHARACTER;
        }
    }
}
