/*
 * Each override only calls its ModifierEffect counterpart, so commands, refreshes, the run step
 * and the end are all handled by the base class.
 */
using UnityEngine;

namespace TalviNix
{
    public class ModifierEffect_ShroomInfection : ModifierEffect
    {

        protected override void Begin()
        {
            base.Begin();

        }

        ModifierParams_ShroomInfection _config;

        bool _burstPlayed = false;

        public override void OnDataReceived(Modifier.CommandEventData data)
        {
            base.OnDataReceived(data);
        }

        public override void Refresh()
        {
            base.Refresh();
        }

        protected override void Run()
        {
            base.Run();
        }

        public override void End()
        {
            base.End();
        }
    }
}
