/*
 * Declares a speed level-up modifier that adds nothing to the Modifier base.
 */
namespace TalviNix
{
    public class HeroModifier_LevelUp_Speed : Modifier
    {
        
    }
}
