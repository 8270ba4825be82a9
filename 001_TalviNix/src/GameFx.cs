/*
 * Base for pooled one-shot effects. PlayFx places the object from the play data and starts the
 * particles, light and sound; StopFx turns them off. A time counter, restarted by PlayFx, drives
 * the decal fade every frame and decides availability when there is no particle system. Subclasses
 * override PlayFx to add coloring.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix {
    public class GameFx : MonoBehaviour, IGameFx, IPoolable {

        public bool playOnAwake = false;

        [Header("Particles")]
        public ParticleSystem particleSys;
        public bool clearStop = false;

        public AudioSource audioSource;
        public AudioClipList sounds;
        [Header("Sounds")]
        public bool oneShot = true;

        [Header("Lights")]
        public Light fxLight;

        [Header("Decals")]
        public Render.Decal decal;
        public AnimationCurve decalFadeCurve;

        [Header("Events")]
        public UnityEvent onPlay;
        public UnityEvent onStop;

        /// <summary>
        /// Seconds since the last PlayFx; Update keeps counting for as long as the object is
        /// enabled.
        /// </summary>
        private float _timeAlive = 0f;

        /// <summary>
        /// Consulted only when there is no particle system; at the default of -1 the instance is
        /// always available, because the timer never drops below zero.
        /// </summary>
        public int aliveTimeOverride = -1;
        public float AliveTimeOverride => aliveTimeOverride;

        private void OnEnable() {
            if (playOnAwake) {
                PlayFx(null);
            }
        }

        private void Update() {
            if (decal) {
                decal.ColorableColor = decal.ColorableColor.WithA(decalFadeCurve.Evaluate(_timeAlive));
            }

            _timeAlive += Time.deltaTime;
        }

        public virtual bool IsAvailable() {
            if (particleSys) {
                return !particleSys.IsAlive(true);
            }

            return _timeAlive >= aliveTimeOverride;
        }

        public virtual bool PlayFx(GameFxManager.PlayFxData fxData = null) {
            // Optional layout: data[0] is the position, data[1] the forward direction and data[2]
            // the global scale; shorter arrays set only the leading fields.
            if (fxData != null && fxData.data != null) {
                if (fxData.data.Length > 0) {
                    transform.position = fxData.data[0];
                }

                if (fxData.data.Length > 1) {
                    transform.rotation = Quaternion.LookRotation(fxData.data[1]);
                }

                if (fxData.data.Length > 2) {
                    transform.SetGlobalScale(fxData.data[2]);
                }

                // When damage data is attached, the same play data is forwarded to the damage
                // number effect.
                if(fxData.dmgData != null) {
                    GameManagers.Fx.Play(FxTarget.Local, GameManagers.Fx.damageNumbers, fxData, out int fxId, null);
                }
            }

            if (particleSys) {
                particleSys.Play(true);
            }

            if (fxLight) {
                fxLight.enabled = true;
            }

            PlaySound();

            // Resetting the clock restarts both the decal fade and the availability countdown.
            _timeAlive = 0f;

            onPlay.Invoke();

            return true;
        }

        public virtual bool StopFx(GameFxManager.StopFxData fxData = null) {

            if (fxLight) {
                fxLight.enabled = false;
            }

            if (particleSys) {
                // With clearStop set, live particles vanish at once; otherwise they live out their
                // lifetimes.
                particleSys.Stop(true, clearStop ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting);
            }

            onStop.Invoke();

            return true;
        }

        public virtual bool Command(GameFxManager.CommandFxData data) {
            return true;
        }

        protected void PlaySound() {
            if (audioSource && sounds) {
                // Without a clip list, the audio source plays whatever clip it already holds.
                sounds.Play(ref audioSource, oneShot);
            } else if (audioSource) {
                audioSource.Play();
            }
        }
    }
}
