/*
 * Ranged minion attack that turns the minion toward its target for the attack duration and
 * launches pooled projectiles on each hit. Initialize caches the shoot parameters, enables target
 * velocity tracking when leading is on, sizes the motion array and picks the launch transform.
 * Play starts the turning coroutine, which halts the nav agent; Stop restores the agent. Hit picks
 * an aim point, optionally leading the target, builds a ballistic or straight motion and fires. A
 * projectile impact can spawn a pooled flak area from the flak parameters.
 */
using System.Collections;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
    public class MinionShootAttackBehaviour : MinionAttackBehaviour
    {
        public bool ballistic = true;
        public Transform launchPosition = null;
        public string launchSlot = null;
        public bool useTargetDirection = false;
        public ObjectPool projectilePool = null;
        public ObjectPool flakPool = null;
        public float targetHeightOffset = 2f;
        public GameFxAssetReference projectile = null;
        public GameFxAssetReference projectileHit = null;

        private Vector3 _delta = Vector3.zero;
        private Vector3 _targetVelocity = Vector3.zero;

        private BaseMinion _minion = null;
        private float _lastAttackTime = 0f;
        private Vector3[] _motionParams = null;
        private MinionShootAttackParameters _params = null;

        public override void Initialize(MinionAttackController controller)
        {
            base.Initialize(controller);
            _minion = _attackController.Minion;
            if(this._parameters)
            {
                _params = this._parameters as MinionShootAttackParameters;
                if(_params != null && _params.leadTarget)
                {
                    this._attackController.computeTargetVelocity = true;
                }
            }
            // Ballistic shots need three entries (start, launch velocity, and a third whose x
            // receives an extra arc output); straight shots need only start and velocity.
            this._motionParams = new Vector3[ballistic ? 3 : 2];
            // A named slot on the geometry's transform collection replaces the inspector launch
            // position when one is found.
            if(!string.IsNullOrEmpty(launchSlot))
            {
                TransformsCollection slotCollection = this._minion.Geometry.GetComponent<TransformsCollection>();
                if(slotCollection != null)
                {
                    this.launchPosition = slotCollection.GetTransform(launchSlot);
                }
            }
            // Falling back to this transform ensures that Hit has a launch point.
            if(this.launchPosition == null)
            {
                this.launchPosition = transform;
            }
        }

        public override void Play()
        {
            // Without a target nothing starts, not even the base Play.
            if(this._attackController.Target == null)
                return;
            base.Play();
            base.StartCoroutine(this._AttackAnimationRoutine());
        }

        public override void Stop()
        {
            base.Stop();
            // Restores the nav agent rotation and movement that _AttackAnimationRoutine disabled.
            this._minion.NavAgent.updateRotation = true;
            this._minion.NavAgent.isStopped = false;
            base.StopAllCoroutines();
        }

        public override void Hit()
        {
            base.Hit();
            Projectile projectile = projectilePool.Get<Projectile>();
            projectile.stopOnFirstHit = true;
            // Damage is rounded to whole points; 12.5 becomes 12 because RoundToInt rounds halves
            // to even.
            projectile.DamageTrigger.damage = Mathf.RoundToInt(this._damage);
            projectile.DamageTrigger.rage = 0;
            projectile.DamageTrigger.damageType = DamageType.PrimaryAttack;
            projectile.DamageTrigger.customData = null;
            SphereCollider collider = projectile.GetComponent<SphereCollider>();
            if(collider)
            {
                collider.radius = this._params.projectileRadius;
            }

            // Target velocity keeps its heading but its speed is capped at leadSpeedClamp; 10
            // units/s with a clamp of 6 becomes 6 along the same heading.
            this._targetVelocity = this._attackController.TargetVelocity.normalized * Mathf.Clamp(this._attackController.TargetVelocity.magnitude, 0, this._params.leadSpeedClamp);
            this._motionParams[0] = launchPosition.position;
            Vector3 targetPos = this._attackController.Target.position;
            // Range(0, 100) yields 0 to 99, so leadProbability acts as a percentage; a value of 25
            // leads about one shot in four.
            if (this._params.leadTarget && UnityEngine.Random.Range(0, 100) < this._params.leadProbability)
            {
                var dragTime = Random.Range(0.0f, this._params.leadDragRange);
                // When an intercept point exists, it is pulled back along the target's heading by
                // a random drag; otherwise the drag is added forward from the target's current
                // position.
                if(MotionMath.GetLeadShootPosition(this._attackController.Target.position, this._motionParams[0], this._targetVelocity,
                                              this._params.projectileSpeed, out targetPos))
                {
                    targetPos -= _targetVelocity.normalized * dragTime;
                }
                else
                {
                    targetPos = this._attackController.Target.position + _targetVelocity.normalized * dragTime;
                }
            }
            if(this.ballistic)
            {
                // The arc aims at the chosen point jittered within a sphere of spread radius, with
                // the launch height plus one passed as an extra arc argument.
                MotionMath.GetBallisticArc(this._motionParams[0], this._params.projectileSpeed, targetPos + Random.insideUnitSphere*_params.spread,
                this.launchPosition.position.y + 1f, out this._motionParams[1], out this._motionParams[2].x);
            }
            else
            {
                // Straight shots get no spread; they aim at the target raised by
                // targetHeightOffset or fly along the launch forward, then scale to
                // projectileSpeed.
                this._motionParams[1] = this.useTargetDirection ? (targetPos + Vector3.up * targetHeightOffset - this._motionParams[0]).normalized : this.launchPosition.forward;
                this._motionParams[1] *= this._params.projectileSpeed;
            }

            projectile.Play(null, this._motionParams, this._OnProjectileHit, this.projectile, this.projectileHit);
        }

        private IEnumerator _AttackAnimationRoutine()
        {
            this._minion.NavAgent.updateRotation = false;
            this._minion.NavAgent.isStopped = true;
            Quaternion rotation = Quaternion.identity;
            float time = 0f;
            // Turning lasts for the configured duration, then the controller is stopped, which
            // ends the attack.
            while (time < this._parameters.duration)
            {
                float deltaTime = Time.deltaTime;
                if(this._attackController.Target == null)
                {
                    this._attackController.Stop();
                    yield break;
                }

                VectorMath.V3Sub(this._attackController.Target.position, this._minionTransform.position, out this._delta);
                Vector3 flatDelta = this._delta.WithY(0);
                // Using the horizontal delta keeps the minion upright; a zero flat delta (target
                // straight above or below) is skipped because LookRotation needs a non-zero
                // direction.
                if(flatDelta != Vector3.zero)
                {
                    rotation = Quaternion.LookRotation(flatDelta);
                    this._minion.transform.rotation = Quaternion.RotateTowards(this._minionTransform.rotation, rotation, this._params.turnSpeed * deltaTime);
                }

                time += deltaTime;
                yield return null;
            }

            this._attackController.Stop();
        }

        private void _OnProjectileHit(DamageTrigger.CollisionData data)
        {
            // Flak is optional: without a flak pool, the impact adds nothing here.
            if(flakPool)
            {
                var flakArea = flakPool.Get<WeaponFlakArea>();
                flakArea.transform.position = data.collisionPoint;
                flakArea.Setup(this._attackController.Minion, data.collisionPoint, (int)this._params.flakDamage, DamageType.PrimaryAttack, 0, this._params.flakRadius,
                    this._params.flakTime, this.projectileHit);
            }
        }
    }
}
