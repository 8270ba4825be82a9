/*
 * Chases hero players and attacks any player collider that enters the proximity trigger while
 * AttackPhase is c_NoAttack. Players inside the aggro trigger build up dwell time in Run. Once one
 * passes aggroTime, it becomes a candidate. The current target is kept until it dies. Then
 * _ValidateTarget takes the candidate if _targetNearbyPlayer allows it, or falls back to the
 * nearest living hero. Initialize must run first: it creates _nearbyPlayers and hooks both
 * triggers.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
    [RequireComponent(typeof(BaseMinion))]
    public class MinionAggroAttack : MinionAttack
    {
        #region Unity Methods

        public LayerMask playerLayerMask;
        public TriggerRelay proximityTrigger;
        /// <summary>
        /// Players entering it are tracked in _nearbyPlayers with a dwell time. When it is
        /// unassigned, only the nearest-living-hero search picks targets.
        /// </summary>
        public TriggerRelay aggroTrigger;

        #endregion
        
        #region Targeting Variables

        /// <summary>
        /// The chase target and its state, kept until that state reports Dead.
        /// </summary>
        private HeroPlayer _targetPlayer;
        private AvatarState _targetState;
        private List<NearbyPlayer> _nearbyPlayers;
        /// <summary>
        /// A candidate promoted from _nearbyPlayers; _ValidateTarget consumes it when the current
        /// target is gone.
        /// </summary>
        private AvatarState _nearbyTarget;
        /// <summary>
        /// Seconds a living player must stay in the aggro trigger before becoming a candidate.
        /// </summary>
        public float aggroTime = 2f;

        #endregion
        
        #region Targeting/aggro Methods
        
        protected virtual void _ProximityTriggerEnter(Collider other)
        {
            // only allow attacks to initiate on collisions with minions that are idling
            // prevents bugs where the minion can atk several times from a single attack
            if (_minion.AttackPhase != c_NoAttack) {
                return;
            }
            
            // Any collider in the mask that resolves to a player starts an attack aimed at that
            // collider's transform.
            if (PhysicsUtils.CheckColliderAgainstMask(other, playerLayerMask)
                && PhysicsUtils.IsPlayerCollision(other, out var playerCol)) {
                _OnAttack(other.transform);
            }
        }
        
        protected virtual void _ProximityTriggerExit(Collider other)
        {
        }

        private void _AggroTriggerEnter(Collider other) {
            if (PhysicsUtils.CheckColliderAgainstMask(other, playerLayerMask)) {
                // A player already listed is not added twice. Dwell time starts at zero.
                if (PhysicsUtils.IsPlayerCollision(other, out var playerCol) && _nearbyPlayers.Find((np) => np.playerState == playerCol.owner) == null) {
                    _nearbyPlayers.Add(new NearbyPlayer(playerCol.owner, 0f));
                }
            }
        }

        private void _AggroTriggerExit(Collider other) {
            if (PhysicsUtils.CheckColliderAgainstMask(other, playerLayerMask)) {
                if (PhysicsUtils.IsPlayerCollision(other, out var playerCol)) {
                    // When the current target leaves the aggro area, the next retarget may take
                    // the aggro candidate again.
                    if (playerCol.owner == _targetState) {
                        _targetNearbyPlayer = true;
                    }
                    var i = _nearbyPlayers.FindIndex((np) => np.playerState == playerCol.owner);
                    if (i != -1)
                    {
                        _nearbyPlayers.RemoveAt(i);
                        // Cancels the attack in progress once the last tracked player has left.
                        if (_nearbyPlayers.Count == 0 && _minion.AttackPhase != c_NoAttack) {
                            Stop();
                        }
                    }
                }
            }
        }
        
        #endregion

        #region overriden Attack Methods

        public override void Initialize() {
            base.Initialize();

            _targetPlayer = null;
            _targetState = null;
            // The list is created here, so Run and the aggro callbacks depend on Initialize having
            // run.
            _nearbyPlayers = new List<NearbyPlayer>();
            
            if (proximityTrigger) {
                proximityTrigger.OnTriggerEnterCallback += _ProximityTriggerEnter;
                proximityTrigger.OnTriggerExitCallback += _ProximityTriggerExit;
            }
            
            if (aggroTrigger) {
                aggroTrigger.OnTriggerEnterCallback += _AggroTriggerEnter;
                aggroTrigger.OnTriggerExitCallback += _AggroTriggerExit;
                
                _targetNearbyPlayer = true;
            }
        }

        public override void Run() {

            var count = _nearbyPlayers.Count;
            // NearbyPlayer is a class, so changing np.time updates the stored entry. A dead player
            // restarts at zero. With aggroTime 2, a player present for just over 2 s becomes
            // _nearbyTarget, unless a living candidate is already held.
            for (int i = 0; i < count; i++) {
                var np = _nearbyPlayers[i];
                if (np.playerState.CurrentState == AvatarState.State.Dead) {
                    np.time = 0f;
                } else {
                    np.time += Time.deltaTime;
                }
                if (np.time > aggroTime) {
                    if (_nearbyTarget == null || _nearbyTarget.CurrentState == AvatarState.State.Dead) {
                        _nearbyTarget = np.playerState;
                    }
                }
            }
            
            // Movement is driven only while no attack is under way.
            if (_minion.AttackPhase == c_NoAttack)
            {
                _FollowTarget();
            }
        }

        protected override void _OnAttack(Transform target) {
            base._OnAttack(target);
            
            _StopMovement();
        }

        protected override void _OnDeath() {
            base._OnDeath();
            
            _StopMovement();

            // Runs after _StopMovement. From here on, _StopMovement and _ValidateTarget skip every
            // agent call because enabled is checked first.
            _minion.NavAgent.enabled = false;
        }

        #endregion
        
        #region Minion Helper Methods
        
        private void _StopMovement()
        {
            // isStopped and ResetPath are touched only on an enabled agent. MovementState is
            // cleared either way.
            if (_minion.NavAgent.enabled)
            {
                _minion.NavAgent.isStopped = true;
                _minion.NavAgent.ResetPath();
            }

            _minion.MovementState = false;
        }
        
        private Vector3 _delta = Vector3.zero;
        private void _ValidateTarget() {
            // A living target is kept even if another player is closer or has been nearby longer.
            if (_targetPlayer != null && _targetState.CurrentState != AvatarState.State.Dead) {
                if (_minion.NavAgent.enabled && _minion.NavAgent.isStopped) {
                    _minion.NavAgent.isStopped = false;
                }
                return;
            }
            _targetPlayer = null;
            _targetState = null;
            
            // Taking the candidate clears both it and the flag. The next candidate therefore waits
            // until the current target leaves the aggro trigger.
            if (_nearbyTarget && _targetNearbyPlayer) {
                _targetPlayer = _nearbyTarget.player as HeroPlayer;
                _targetState = _nearbyTarget;
                _nearbyTarget = null;
                _targetNearbyPlayer = false;
            }
            // Falls back to the nearest living hero by squared distance. With no living heroes,
            // both fields stay null and _FollowTarget stops movement.
            if (_targetPlayer == null) {
                // set to max possible value
                var smallestDistance = float.MaxValue;
                for (int i = 0, c = PlayerEntity.allHeroPlayers.Count; i < c; i++) {
                    var currentPlayer = PlayerEntity.allHeroPlayers[i] as HeroPlayer;
                    var currentState = currentPlayer.avatarState;
                    if (currentState.CurrentState != AvatarState.State.Dead) {
                        // get the squared distance between this player and the minion
                        var currentDistance = VectorMath.V3DeltaSqrMagnitude(currentPlayer.Transform.position,
                            _minion.transform.position);
                    
                        // if the new squared distance is smaller than the squared distance of the current target
                        if (currentDistance < smallestDistance) {
                            smallestDistance = currentDistance;
                            // set the new target
                            _targetPlayer = currentPlayer;
                            _targetState = currentState;
                        }
                    }
                }
            }
            if (_targetPlayer != null && _minion.NavAgent.enabled && _minion.NavAgent.isStopped) {
                _minion.NavAgent.isStopped = false;
            }
        }

        private void _FollowTarget() {
            _ValidateTarget();
            if (_targetPlayer && _minion.NavAgent.enabled) {
                _minion.NavAgent.SetDestination(_targetPlayer.transform.position);
                _minion.MovementState = true;
            } else {
                _StopMovement();
            }
        }
        
        #endregion
        
        #region Nested Types
        
        /// <summary>
        /// Pairs a player state with the seconds it has spent alive inside the aggro trigger.
        /// </summary>
        public class NearbyPlayer
        {
            public AvatarState playerState;
            public float time;

            public NearbyPlayer(AvatarState state, float t)
            {
                playerState = state;
                time = t;
            }
        }
        #endregion
        
        /// <summary>
        /// Starts true, so the first retarget may use an aggro candidate.
        /// </summary>
        private bool _targetNearbyPlayer = true;
    }
}
