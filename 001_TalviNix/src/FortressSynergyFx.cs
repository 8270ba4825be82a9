/*
 * Pooled effect that plays its particles and moves along a three-point checkpoint path taken from
 * the play data. Pool availability follows _aliveTime: PlayFx sets it to aliveTimeExtraFx plus the
 * x of the first data vector, and StopFx zeroes it.
 */
using UnityEngine;

namespace TalviNix
{
    public class FortressSynergyFx : MonoBehaviour, IGameFx, IPoolable
    {
        [Header("References")]
        public ParticleSystem particleSys;
        public CheckpointMotion checkpointMotion;

        [Header("References")]
        public float aliveTimeExtraFx = 1.0f;

        float _aliveTime;
        public float AliveTimeOverride => -1.0f;

        public bool PlayFx(GameFxManager.PlayFxData data)
        {
            particleSys.Play(true);

            // For example, an extra 1 s plus an x of 2 gives 3.
            _aliveTime = aliveTimeExtraFx + data.data[0].x;
            checkpointMotion.Setup(new Vector3[] { data.data[0], data.data[1], data.data[2] });
            checkpointMotion.Play();

            // Faces from the third point toward the second.
            transform.rotation = Quaternion.LookRotation(data.data[1] - data.data[2], Vector3.up);

            return true;
        }

        public bool Command(GameFxManager.CommandFxData data) { return true; }

        public bool StopFx(GameFxManager.StopFxData data)
        {
            _aliveTime = 0;
            particleSys.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            checkpointMotion.Stop();
            return true;
        }

        public bool IsAvailable()
        {
            // The pool can reuse this effect once _aliveTime is zero or below.
            return _aliveTime <= 0.0f;
        }
    }
}
