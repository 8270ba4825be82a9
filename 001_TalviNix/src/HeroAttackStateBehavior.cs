/*
 * Tracks which attack phase an Animator layer is in and reports each phase change to subscribers.
 * On the first state entry on the matching layer, _Setup builds a table from each phase's name
 * hash to its phase id. Later entries look up the entered state's short-name hash and, on a hit,
 * store the id and raise OnAttackPhaseChanged. Leaving the sub-state machine raises the event with
 * 0 and then resets the phase to 0. SetAttackPhase forces a phase by array index and plays that
 * state on the configured layer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class HeroAttackStateBehavior : StateMachineBehaviour
    {
        [Header("Parameters")]
        public AttackPhase[] attackPhases;
        /// <summary>
        /// Only OnStateEnter calls for this layer index update the phase; calls for other layers
        /// are ignored.
        /// </summary>
        public int           layer = 1;

        private int  _attackPhase = 0;
        /// <summary>
        /// Set by _Setup on the first matching OnStateEnter, so the table is built once per
        /// behaviour instance.
        /// </summary>
        private bool _setupReady  = false;

        private Animator _anim;
        
        [System.Serializable]
        public class AttackPhase
        {
            public string attackPhaseName;
            public int    attackPhaseId;

            public int PhaseHash
            {
                get
                {
                    // -1 marks the hash as not yet computed; it is cached on first read, so
                    // StringToHash runs once per phase.
                    if (_phaseHash == -1)
                    {
                        _phaseHash = Animator.StringToHash(attackPhaseName);
                    }
                    return _phaseHash;
                }
            }
            private int _phaseHash = -1;
        }

        public int GetAttackPhase()
        {
            return _attackPhase;
        }

        /// <summary>
        /// value indexes attackPhases rather than naming a phase id, so it must be within the
        /// array's range; the change event is not raised here.
        /// </summary>
        public void SetAttackPhase(int value, Animator animator)
        {
            _anim        = animator;
            _attackPhase = value;
            
            if (_anim != null)
                _anim.Play(attackPhases[value].attackPhaseName, layer);
        }
        
        /// <summary>
        /// Removing before adding keeps a handler from being subscribed twice, so repeated
        /// subscriptions still fire once per change.
        /// </summary>
        public event System.Action<int> OnAttackPhaseChanged
        {
            add
            {
                _onAttackPhaseChanged -= value;
                _onAttackPhaseChanged += value;
            }
            remove => _onAttackPhaseChanged -= value;
        }

        private event System.Action<int> _onAttackPhaseChanged;

        /* Dictionary matching a phase hash to an attackId (case attackPhases.lenght > 1) */
        private Dictionary<int, int> _stateToPhaseTable;

        private void _Setup()
        {
            _stateToPhaseTable = new Dictionary<int, int>();
            for (int i = 0; i < attackPhases.Length; i++)
            {
                var hash = attackPhases[i].PhaseHash;
                // When two phases share a name, the id of the first one in the array wins.
                if (!_stateToPhaseTable.ContainsKey(hash))
                {
                    _stateToPhaseTable.Add(hash, attackPhases[i].attackPhaseId);
                }
            }

            _setupReady = true;
        }

        public void CloneEventsTo(HeroAttackStateBehavior otherASB)
        {
            // Hands this instance's invocation list to the other behaviour, removing it first so a
            // repeated call does not stack the same handlers again.
            otherASB.OnAttackPhaseChanged -= _onAttackPhaseChanged;
            otherASB.OnAttackPhaseChanged += _onAttackPhaseChanged;
        }

        public override void OnStateMachineExit(Animator   animator, int stateMachinePathHash)
        { 
            _anim = animator;
            // Subscribers hear 0 before the stored phase resets, and they hear it even when the
            // phase was already 0.
            _onAttackPhaseChanged?.Invoke(0);
            _attackPhase = 0;
        }
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if(layer != layerIndex)
                return;
            
            if (!_setupReady)
            {
                _Setup();
            }

            /* We rely on the hash to determinate the state (instead of the full name of the state),
                despite it requiring a dictionary arrangament in runtime */
            if (_stateToPhaseTable.TryGetValue(stateInfo.shortNameHash, out int value))
            {
                // A state whose short-name hash is not in the table leaves both the phase and the
                // event untouched.
                _attackPhase = value;
                _onAttackPhaseChanged?.Invoke(_attackPhase);
            }
        }
    }
}
