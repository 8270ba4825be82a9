/*
 * Configuration asset for the boss attractor. The pull starts at force and fades linearly to
 * minForce over the modifier's duration.
 */
using UnityEngine;

namespace TalviNix {
    [CreateAssetMenu(fileName = "ModifierBossAttractor", menuName = "TalviNix/Config/Hero/Modifiers/BossAttractor",
        order = 0)]
    public class ModifierBossAttractorParameters : ModifierParameters {
        public float force = 10f;
        public float minForce = 1f;
    }

}
