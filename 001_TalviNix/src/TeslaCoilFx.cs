/*
 * Effect that retriggers a lightning bolt every frame and plays its particle systems while active.
 * PlayFx restarts the bolt coroutine and plays each particle system along with its children.
 * StopFx stops the coroutine and stops the particles. Commands are accepted and ignored.
 */
using System.Collections;
using DigitalRuby.ThunderAndLightning;
using UnityEngine;

namespace TalviNix
{
    public class TeslaCoilFx : MonoBehaviour, IGameFx
    {
        public LightningBoltPathScript lightningBolt;
        public ParticleSystem[] particleFx;

        protected Coroutine _fxRoutine;

        public bool PlayFx(TalviNix.GameFxManager.PlayFxData fxData)
        {
            // The previous loop is stopped first, so two loops never trigger the bolt together.
            if (_fxRoutine != null)
            {
                StopCoroutine(_fxRoutine);
            }

            _fxRoutine = StartCoroutine(FxRoutine());

            foreach (var fx in particleFx)
            {
                fx.Play(true);
            }

            return true;
        }

        public bool StopFx(TalviNix.GameFxManager.StopFxData fxData)
        {
            if (_fxRoutine != null)
            {
                StopCoroutine(_fxRoutine);
            }

            foreach (var fx in particleFx)
            {
                fx.Stop(true);
            }

            return true;
        }

        public virtual bool Command(TalviNix.GameFxManager.CommandFxData data)
        {
            return true;
        }

        protected IEnumerator FxRoutine()
        {
            // Never ends by itself; only StopCoroutine in PlayFx or StopFx halts it.
            while (true)
            {
                lightningBolt.Trigger();
                yield return null;
            }
        }
    }
}
