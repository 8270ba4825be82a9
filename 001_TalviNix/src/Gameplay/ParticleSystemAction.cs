/*
 * Plays or stops a ParticleSystem on the target, or on this object when no target is set. The play
 * flag chooses which on each Run.
 */
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class ParticleSystemAction : Action
    {
        public bool play = true;

        private ParticleSystem _psys;

        private void Awake()
        {
            // The system is looked up only once, here, so assigning a target after Awake has no
            // effect.
            if (target != null)
            {
                _psys = target.GetComponent<ParticleSystem>();
            }
            else
            {
                _psys = GetComponent<ParticleSystem>();
            }

            // A missing system is only logged and never looked up again.
            if (_psys == null)
            {
                Debug.LogError("ParticleFxPlaybackAction cannot find the particle system component!");
            }
        }

        public override void Run()
        {
            if (play)
            {
                _psys.Play();
            }
            else
            {
                _psys.Stop();
            }
        }
    }
}
