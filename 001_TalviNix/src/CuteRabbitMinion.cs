/*
 * Melee minion variant whose master and initialization hooks only defer to the inherited melee
 * minion behaviour.
 */
namespace TalviNix
{
    public class CuteRabbitMinion : MeleeMinion
    {
        public override void OnStartMaster()
        {
            base.OnStartMaster();
        }

        public override void OnInitialize()
        {
            base.OnInitialize();
        }
    }
}
