/*
 * Each time the component is enabled, plays every listed particle system not already playing; an
 * unassigned or empty list does nothing.
 */
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
    public class ParticleSystemLauncher : MonoBehaviour
    {
        public ParticleSystem[] systems;
        private void OnEnable()
        {
            if (systems == null || systems.Length == 0) return;

            for(int i = 0; i <systems.Length; i++)
            {
                if (systems[i].isPlaying) continue;
                systems[i].Play();
            }
        }
    }

}
