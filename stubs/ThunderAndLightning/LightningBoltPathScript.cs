// Stand-in for the lightning asset's DigitalRuby.ThunderAndLightning.LightningBoltPathScript: a bolt along a path fired on demand; Trigger draws nothing here.
namespace DigitalRuby.ThunderAndLightning
{
    public class LightningBoltPathScript : LightningBoltPathScriptBase
    {
        /// <summary>Fires one bolt along the path (no visual in this stand-in).</summary>
        public void Trigger() { }
    }
}
