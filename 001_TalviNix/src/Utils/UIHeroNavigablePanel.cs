/*
 * On Awake, after the base Awake, registers the character and rage-ability elements with the
 * navigable panel, then gives them ids 0 and 1 from HeroPanels.
 */
namespace TalviNix.Utils
{
    public class UIHeroNavigablePanel : UIPlayerNavigablePanel
    {
        public enum HeroPanels
        {
            CHARACTER = 0,
            RAGE = 1
        }

        public UIPlayerNavigableElement characterPanel;
        public UIPlayerNavigableElement rageAbilityPanel;

        protected override void Awake()
        {
            base.Awake();

            RegisterNavigableElement(characterPanel);
            RegisterNavigableElement(rageAbilityPanel);

            characterPanel.Id = (int) HeroPanels.CHARACTER;
            rageAbilityPanel.Id = (int) HeroPanels.RAGE;
        }
    }
}
