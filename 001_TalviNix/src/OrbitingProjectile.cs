/*
 * Stops a projectile once its orbiting motion has turned through a set number of degrees, and can
 * let it ignore receivers that would force it to stop.
 */
using UnityEngine;

namespace TalviNix
{
    [RequireComponent(typeof(OrbitingMotion))]
    public class OrbitingProjectile : Projectile
    {
        private OrbitingMotion _om;

        /// <summary>
        /// When true, _CheckForceStop never reports a forced stop, so only stopOnFirstHit, floor or
        /// wall collisions, lifetime or the spin limit end the flight.
        /// </summary>
        public bool ignoreForceStop = false;

        private bool _ended = false;
        private float _maxSpin;
        protected override void Awake()
        {
            _om = GetComponent<OrbitingMotion>();
            base.Awake();
        }

        public override void Play(
            Entity owner,
            Vector3[] motionParameters,
            System.Action<DamageTrigger.CollisionData> hitCallback,
            int fx = 0, int hitFx=0,
            Vector2[] data2 = null)
        {
            // Slot 3's z is read as full turns. For example, 2.5 gives a limit of 900 degrees.
            _maxSpin = motionParameters[3].z * 360;
            base.Play(owner, motionParameters, hitCallback, fx, hitFx);
            // Cleared after base.Play so Update checks the spin limit again for this flight.
            _ended = false;
        }

        private void Update()
        {
            if (_ended)
            {
                return;
            }
            // The _ended flag set below keeps Stop from running again on later frames.
            if (_maxSpin <= _om.GetSpunAngles())
            {
                Stop();
                _ended = true;
            }
        }

        protected override bool _CheckForceStop(DamageTrigger.CollisionData data)
        {
            if (ignoreForceStop)
            {
                return false;
            }
            return base._CheckForceStop(data);
        }

        public override void Stop()
        {
            
            base.Stop();
        }
    }
}
