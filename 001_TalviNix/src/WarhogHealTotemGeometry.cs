/*
 * Visuals of the heal totem, driven by calls from WarhogHealTotemActor's control events. Drop
 * animates the totem falling from dropHeight over the actor's fallTime, then swaps in the landed
 * model. ParticleSysActive turns on or off the sparks and lightning that link the totem and the
 * boss. Heal shows heal numbers over the boss, and Die hides everything and spawns deathPrefab.
 * While particles are on, LateUpdate keeps the boss-end effect transform on the boss geometry's
 * centerFxTransform.
 */
using DigitalRuby.ThunderAndLightning;
using System.Collections;
using UnityEngine;

namespace TalviNix {


    public class WarhogHealTotemGeometry : ActorGeometry
    {
        [Header("References")]
        public Lifebar lifeBar;
        [Space]
        public LightningBoltPathScriptBase lightingFx;
        public ParticleSystem towerSparksFx;
        public ParticleSystem bossSparksFx;
        public Transform bossFxTransfrorm;
        [Space]
        public GameObject rootGeo;
        public GameObject rootGeoDrop;
        public GameObject deathPrefab;
        public GameFx dropExplosionFx;
        public GameObject decal;

        [Header("Parameters")]
        public float dropHeight= 30;
        public float decalBlinkRate = 5.0f;
        /// <summary>
        /// Sampled from 1 down to 0 as the fall progresses; its value is the fraction of dropHeight
        /// above the landing spot.
        /// </summary>
        public AnimationCurve dropCurve;

        // CACHE
        bool _dead;
        bool _dropStarted;
        bool _particlesActive;
        WarhogHealTotemActor _actor;
        BossGeometry _bossGeo;
        GameFxManager.PlayFxData _damageNumberFxData;

        Coroutine _dropRoutine;

        public bool ParticleSysActive
        {
            get
            {
                // Reads false after Die, even if the stored flag is still set.
                return _particlesActive && !_dead;

            }

            set
            {
                // The early exit means that setting the current value again does nothing.
                // _DropRoutine works around this by clearing the stored value before setting it
                // again once the particles exist.
                if (_particlesActive == value) return;
                _particlesActive = value;

                // If Enabled
                if (value)
                {
                    _UpdateLightingPos();
                    towerSparksFx.Play(true);
                    bossSparksFx.Play(true);

                }
                // if disable
                else
                {
                    towerSparksFx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                    bossSparksFx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }

                // The lightning script is enabled together with the particles; Start turns it off
                // until then.
                lightingFx.enabled = value;

            }
        }

        protected override void Start()
        {
            base.Start();

            lightingFx.enabled = false;
            _actor = TargetObject as WarhogHealTotemActor;

            // force OFF
            rootGeoDrop.SetActive(false);
            rootGeo.SetActive(false);
            // Only the decal is visible before the drop; both models stay hidden until Drop runs.
            decal.gameObject.SetActive(true);
        }

        void LateUpdate()
        {
            // Placed again every frame so the lightning follows the moving boss.
            if (ParticleSysActive)
            {
                _UpdateLightingPos();
            }
        }


        public void UpdateHpBar(float ratio)
        {
            if (_dead) return;
            lifeBar.UpdateLevel(ratio);
        }

        public void Drop()
        {
            // Guards against repeat drops, for example an e_resyncState arriving after e_drop.
            if (_dropStarted) return;
            _dropStarted = true;

            _dropRoutine = StartCoroutine(_DropRoutine());
        }

        public void Heal(int heal)
        {

            // create damage fx
            if (_actor != null)
            {
                // One PlayFxData is created on first use and reused for every heal.
                if (_damageNumberFxData == null) _damageNumberFxData = new GameFxManager.PlayFxData(_actor.BossAvatarState.Id, null, null,new GameFxManager.DamageFxData());
                _damageNumberFxData.dmgData.dmgType = (int)DamageType.Heal;
                _damageNumberFxData.dmgData.damage = heal;
                _damageNumberFxData.targetId = (int)_actor.BossAvatarState.Id.Value;

                // Played only locally, since every peer receives the heal event.
                GameManagers.Fx.Play(FxTarget.Local, (int)GameManagers.Fx.damageNumbers, _damageNumberFxData, out _);

            }

        }

        public void Die()
        {
            _dead = true;
            // Assigning false goes through the setter, which stops the sparks and lightning unless
            // they were already off.
            ParticleSysActive = false;

            lifeBar.lifebarTr.gameObject.SetActive(false);


            if(_dropRoutine != null)
            {
                StopCoroutine(_dropRoutine);
            }

            rootGeo.gameObject.SetActive(false);
            rootGeoDrop.gameObject.SetActive(false);

            // deathPrefab is spawned as a child of the totem.
            Instantiate(deathPrefab, transform).transform.Defaults(true, true, true);
        }


        void _UpdateLightingPos()
        {
            if(_actor == null)
            {
                // Falls back to TargetObject when called before Start has cached the actor.
                _actor = TargetObject as WarhogHealTotemActor;
            }

            if(_bossGeo == null)
            {
                _bossGeo = _actor.BossAvatarState.avatar.Geometry as BossGeometry;
            }

           // Returns without moving the effect when the boss geometry is not a BossGeometry.
           if(_bossGeo == null)
            {
                return;
            }

            bossFxTransfrorm.position = _bossGeo.centerFxTransform.position;

        }

        #region COROUTINES

        IEnumerator _DropRoutine()
        {
            yield return null;

            if (_actor == null)
            {
                // The actor is needed for Parameters.fallTime and is cached in Start.
                yield return new WaitUntil(() => _actor != null);
            }


            rootGeoDrop.SetActive(true);


            var t = _actor.Parameters.fallTime;

            var dropStartLocal = Vector3.up * dropHeight;



            while (t > 0.0f)
            {
                // Example: with fallTime 1 and a linear curve, after 0.25 s t is 0.75, so the
                // model sits 22.5 of 30 units up. Vector3.Lerp clamps curve values outside 0–1.
                rootGeoDrop.transform.localPosition = Vector3.Lerp(Vector3.zero, dropStartLocal, dropCurve.Evaluate(t / _actor.Parameters.fallTime));

                t -= Time.deltaTime;
                yield return null;
            }

            // Landing swaps the falling model for the grounded one and hides the decal.
            decal.gameObject.SetActive(false);
            rootGeoDrop.SetActive(false);
            rootGeo.SetActive(true);

            dropExplosionFx.PlayFx(null);

            // wait next frame for particles to be instantiated
            yield return null;
            // Playing again once the landed particles exist. The stored flag is cleared first so
            // the setter does not take its early exit.
            if (_particlesActive) { _particlesActive = false; ParticleSysActive = true; }

        }

        #endregion
    }
}
