/*
 * Rigidbody steering for the fortress flying minion. Each Run picks a target in a fixed priority:
 * a claimed ranged minion, then a random defense obstacle, and then the boss. Targeting is
 * throttled by refreshMinionInterval. A static set marks ranged minions already claimed, so no two
 * flyers chase the same one. Coming within attack distance starts the grab through the actor. The
 * grab animation event then calls OnAnimGrabMinion, which rechecks the range and asks the boss
 * weapon effect to consume the minion. It heals the boss and spawns a replacement, then releases
 * the claim.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class FortressFlyingMinionAttack : MinionAttack
    {
        [Header("References")]
        public Rigidbody myRb;
        
        FortressFlyingMinionActor _flyingMinion;
        
        BossAvatarState _bAS;
        BossWeaponEffect_Fortress _bWepEffect;

        FortressRangedMinion _fRangedMinionTarget;
        FortressObstacleActor _fObstacleTarget;
        float _lastTargetingTime;
        float _lastWallTargetingTime;
        bool _chaseResumed;
        float _sqMinionTargetDistance;

        /// <summary>
        /// True from the grab request until the grab animation event, so that only one grab is
        /// requested at a time.
        /// </summary>
        bool _chewing;

        /// <summary>
        /// Static, so all flying minions share it; a minion added here is skipped by the other
        /// flyers' target queries.
        /// </summary>
        private static HashSet<FortressRangedMinion> _targetMinions;
        
        protected override void Start()
        {
            base.Start();

            if (_targetMinions == null)
            {
                _targetMinions = new HashSet<FortressRangedMinion>();
            }
            
            _flyingMinion = _minion as FortressFlyingMinionActor;
            _bAS = PlayerEntity.bossPlayer.AvatarState as BossAvatarState;
            _bWepEffect = _bAS.ItemEffects[_bAS.avatar.Weapon.id] as BossWeaponEffect_Fortress;
            
            // Without the fortress weapon effect on the boss, this attack disables itself.
            if (_bWepEffect == null)
            {
                enabled = false;
            }

            // The nav agent is turned off because movement is driven through the rigidbody.
            if (_flyingMinion.NavAgent)
            {
                _flyingMinion.NavAgent.enabled = false;
            }

            // Stored squared so that range checks can compare against squared distances.
            _sqMinionTargetDistance = Mathf.Pow(_flyingMinion.FlyingMinionParameters.attackDistance, 2.0f);
        }

        public override void Run()
        {
            base.Run();

            // While less than one interval has passed since _lastTargetingTime, Run does nothing,
            // and the minion does not move.
            if (Time.time - _lastTargetingTime < _flyingMinion.FlyingMinionParameters.refreshMinionInterval)
            {
                return;
            }
            
            // A claimed target is chased on every pass until a grab clears it.
            if (_fRangedMinionTarget != null)
            {
                _TargetRangedMinion();
                return;
            }

            // After start-up and after each claim, one pass only restarts the timer, which adds
            // one more interval of pause before a new target is chosen.
            if (!_chaseResumed)
            {
                _lastTargetingTime = Time.time;
                _chaseResumed = true;
                return;
            }
            
            if (_chaseResumed && _bWepEffect.RangedMinionCount > 0)
            {
                // The predicate skips dead minions and any minion already claimed by some flyer.
                _fRangedMinionTarget = _bWepEffect.GetYoungestAliveRangedMinion(m => m.HitPoints > 0.0f && !_targetMinions.Contains(m));

                if (_fRangedMinionTarget != null)
                {
                    // Cleanup null entries from hashset
                    _targetMinions.RemoveWhere(t => t == null);
                    
                    // Claiming clears _chaseResumed, so the wait-then-choose cycle repeats after
                    // this target is consumed.
                    _chaseResumed = false;
                    _targetMinions.Add(_fRangedMinionTarget);
                    return;
                }
            }

            if (_bWepEffect.DefenseObstaclesCount > 0)
            {
                _TargetRandomWall();
                return;
            }
            
            // When there are no ranged minions and no obstacles left, the minion flies at the
            // boss.
            _TargetBoss();
        }

        private void _TargetBoss()
        {
            _FlyTowards(_bAS.transform.position);
        }
        
        private void _TargetRandomWall()
        {
            // The wall target is re-rolled once each interval, so the minion can switch walls
            // while attacking.
            if (Time.time - _lastWallTargetingTime > _flyingMinion.FlyingMinionParameters.refreshMinionInterval)
            {
                _fObstacleTarget = null;
            }
            
            if (_fObstacleTarget == null)
            {
                _fObstacleTarget = _bWepEffect.GetRandomDefenseObstacle();
                _lastWallTargetingTime = Time.time;
            }
            
            // If the weapon effect returns no obstacle, the minion holds still for this pass.
            if (_fObstacleTarget == null)
                return;
            
            _FlyTowards(_fObstacleTarget.transform.position);
        }

        /// <summary>
        /// The minion flies at the ranged minion without a stopping offset and requests a grab once
        /// inside attack distance.
        /// </summary>
        private void _TargetRangedMinion()
        {
            _FlyTowards(_fRangedMinionTarget.transform.position, false);
            
            if (!_chewing && _sqMinionTargetDistance > VectorMath.V3DeltaSqrMagnitude(myRb.position, _fRangedMinionTarget.transform.position))
            {
                _chewing = true;
                _flyingMinion.OnAttackGrabMinion();
            }
        }

        /// <summary>
        /// SmoothDamp velocity state, kept across calls and shared by every target.
        /// </summary>
        private Vector3 _refVel = Vector3.zero;
        
        private void _FlyTowards(Vector3 position, bool stopping = true)
        {
            Vector3 offset = Vector3.zero;

            // When stopping is false the offset stays zero, and the minion aims straight at the
            // position.
            if (stopping)
            {
                VectorMath.V3Sub(transform.position, position, out offset);
            }

            // Any movement root flag sets the max speed to zero, which freezes translation.
            var maxSpeed = _minion.MovementRootFlags > 0 ? 0.0f : _flyingMinion.FlyingMinionParameters.speed;
            // smoothTime is speed divided by acceleration, so a speed of 10 and an acceleration of
            // 5 give 2 s.
            myRb.MovePosition(Vector3.SmoothDamp(myRb.position, position - offset, ref _refVel, _flyingMinion.FlyingMinionParameters.speed / _flyingMinion.FlyingMinionParameters.acceleration, maxSpeed));
            // Turns at most angularSpeed degrees per call, not per second.
            myRb.MoveRotation(Quaternion.RotateTowards(myRb.rotation, Quaternion.LookRotation(position - myRb.position, Vector3.up), _flyingMinion.FlyingMinionParameters.angularSpeed));
        }

        public void OnAnimGrabMinion()
        {
            // Range is checked again at the animation event, because the target may have moved
            // away during the grab animation.
            if (_fRangedMinionTarget != null && _sqMinionTargetDistance > VectorMath.V3DeltaSqrMagnitude(myRb.position, _fRangedMinionTarget.transform.position))
            {
                // The consume can be refused; the heal and the replacement spawn happen only when
                // it is granted.
                var consumateMinonRequest = _bWepEffect.RequestRangedMinionConsume(_fRangedMinionTarget);
                if (consumateMinonRequest)
                {
                    _flyingMinion.OnAttackHealBossRequest();
                    _bWepEffect.SpawnRangedMinion();
                }
                
                // The claim is released whether or not the consume was granted.
                if (_targetMinions.Contains(_fRangedMinionTarget))
                {
                    _targetMinions.Remove(_fRangedMinionTarget);
                }
                
                // Clearing the target and restarting the timer sends Run back through the
                // pause-and-choose cycle.
                _fRangedMinionTarget = null;
                
                _lastTargetingTime = Time.time;
            }

            // Reset even when the target is out of range, so a new grab can be requested on a
            // later pass.
            _chewing = false;
        }
    }
}
