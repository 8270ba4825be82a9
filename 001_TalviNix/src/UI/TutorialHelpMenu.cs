/*
 * A menu whose behaviour comes entirely from SimpleMenu for its own type.
 */
namespace TalviNix.UI
{

    public class TutorialHelpMenu : SimpleMenu<TutorialHelpMenu>
    {

    }
}
