/*
 * Drives the shredder's visuals on each peer. The actor's control events call its public methods
 * to swap from barrel to turret form, spin the rotor, toggle the out-of-range indicator, update
 * the lifebar and play the death. LateUpdate eases the rotor speed toward a target read from the
 * same damage rate curve the actor uses. After Die, the other calls are ignored while the model
 * sinks and is destroyed.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    #region Definitiion

    public class ShredderTrapGeometry : ActorGeometry
    {
       [Header("References")]
        public Animator    anim;
        public Lifebar     lifeBar;
        public GameObject  rangeIndicator;
        public Transform   rotator;
        public GameObject  barrelGeometry;
        public GameObject  turretGeometry;        
        public GameFx      barrelExplosionFx;

        [Header("Parameters")]
        public float       slowdownTime   = 0.4f;
        public float       sinkDelay      = 1f;
        public float       sinkTime       = 1f;
        public float       speedMultiplier = 1.2f;
        
        /// <summary>
        /// Flipped on each rotor start, so successive attacks spin in opposite directions.
        /// </summary>
        private int        _rotDirection  = 1;
        private int        _rotatorMotionIdx;
        private bool                 _dead;
        private bool                 _turretFormActive;
        private bool                 _rotorActive;
        private float                _rotatorTime;
        private float                _refSpeed;
        private float                _rotSpeed;
        
        private ShredderTrapActor    _shredderActor;

        private Vector3 _localRot;

        public void UpdateLifebarColor(Color color)
        {
            lifeBar.SetColor(color);
        }
        
        protected override void Awake()
        {
            base.Awake();
            rangeIndicator.SetActive(false);
        }

       
        protected void LateUpdate()
        {
            if (_rotorActive)
            {
                _rotatorTime += Time.deltaTime;

                var shredder = GetShredder()?.ShredderParameters;
                if (shredder == null) return;
                // Degrees per second are 360 divided by the curve value: a value of 0.5 gives 720,
                // shown as 864 after speedMultiplier 1.2.
                var targetSpeed = (1f / shredder.damageRateCurve.Evaluate(_rotatorTime / shredder.attackDuration)) * 360f;

                // SmoothDamp over slowdownTime eases both spin-up and spin-down instead of jumping
                // to the new speed.
                _rotSpeed = Mathf.SmoothDamp(_rotSpeed, targetSpeed * _rotDirection, ref _refSpeed, slowdownTime);
            }
            else
            {
                _rotSpeed   = Mathf.SmoothDamp(_rotSpeed, 0f, ref _refSpeed, slowdownTime);
                _rotatorTime = 0f;
            }

            _localRot    += Vector3.forward * _rotSpeed * speedMultiplier * Time.deltaTime;
            rotator.localRotation = Quaternion.Euler(_localRot);
        }

        private ShredderTrapActor GetShredder()
        {
            // Re-casts only when TargetObject has changed.
            if (_shredderActor == null || _shredderActor != TargetObject)
            {
                _shredderActor = TargetObject as ShredderTrapActor;
            }
            return _shredderActor;
        }

        public void UpdateHpBar(float ratio)
        {
            if (_dead) return;
            lifeBar.UpdateLevel(ratio);
        }

        public void EnableRotor(bool enable)
        {
            if (_dead) return;
            // Repeated calls with the same value change nothing, so the spin direction flips only
            // on a real start.
            if (_rotorActive == enable) return;
            _rotatorTime = 0f;
            if (enable)
            {
                _rotDirection *= -1;
                _rotorActive = true;
            }
            else
            {
                _rotorActive = false;
            }
        }

        public void EnableOutOfRangeIndicator(bool enable)
        {
            if (_dead) return;
            rangeIndicator.gameObject.SetActive(enable);
        }

        public void Die()
        {
            _dead        = true;
            _rotorActive = false;
            
            anim.SetTrigger("Death");
            StartCoroutine(_SinkRoutine());
            
            lifeBar.lifebarTr.gameObject.SetActive(false);
        }

        public void ActivateTurretForm()
        {
            // Guarded because both travel end and resync call it; the swap and barrel explosion
            // happen once.
            if (_turretFormActive) return;
            _turretFormActive = true;
            
            barrelGeometry.gameObject.SetActive(false);
            turretGeometry.gameObject.SetActive(true);
            
            barrelExplosionFx.PlayFx();
        }

        public override void OnDamageReceived()
        {
            base.OnDamageReceived();
            anim.SetTrigger("DamageTaken");
        }

        /// <summary>
        /// After sinkDelay, lowers the model by twice its height over sinkTime, snaps it to the end
        /// point and destroys the object.
        /// </summary>
        protected IEnumerator _SinkRoutine()
        {
            if(sinkDelay > 0f) yield return new WaitForSeconds(sinkDelay);
            
            var initialPos = _transform.position;
            var targetPos  = _transform.position + Vector3.down * (height * 2f);
            var time = 0f;
            while (time < sinkTime)
            {
                var f = time / sinkTime;
                _transform.position = Vector3.Lerp(initialPos, targetPos, f);
                time+=Time.deltaTime;
                yield return null;
            }

            _transform.position = targetPos;
            Destroy(gameObject);
        }

    }
    #endregion
}
