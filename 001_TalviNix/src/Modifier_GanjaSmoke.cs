
/*
 * Overrides the per-frame update with an empty body, so the base update logic does not run for
 * this modifier.
 */
namespace TalviNix
{
    public class Modifier_GanjaSmoke : Modifier
    {
        protected override void OnUpdate()
        {
            
        }
    }
}
