// Stand-in for the lightning asset's DigitalRuby.ThunderAndLightning.LightningBoltPathScriptBase: a bolt effect along a path; its glow tint is kept (nothing is drawn).
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    public class LightningBoltPathScriptBase : MonoBehaviour
    {
        public Color GlowTintColor = Color.white;
    }
}
