/*
 * A base attack component. It caches the BaseMinion in Awake and tracks _attacking. _OnAttack
 * marks an attack as started and Stop resets it. Subclasses supply Run, Hit and their own start
 * and finish logic.
 */
using UnityEngine;

namespace TalviNix
{
    [RequireComponent(typeof(BaseMinion))]
    public class MinionAttack : MonoBehaviour {
        protected BaseMinion _minion;
        protected bool _attacking;

        public BaseMinion Minion => _minion;
        public bool IsAttacking => _attacking;

        private void Awake()
        {
            _minion = GetComponent<BaseMinion>();
        }

        protected virtual void Start()
        {
            _attacking = false;
        }

        public virtual void Initialize() {
            
        }

        public virtual void Clear() { }

        /// <summary>
        /// AttackPhase values stored on the minion: none, started by _OnAttack, finished by
        /// subclasses.
        /// </summary>
        public const int c_NoAttack = 0;
        public const int c_StartAttack = 1;
        public const int c_FinishAttack = 2;
        
        public virtual void Stop()
        {
            _attacking = false;
            _minion.AttackPhase = c_NoAttack;
            
            // If the minion is already dead when an attack is stopped, the subclass death logic
            // runs here.
            if (_minion.State == Actor.States.Dead)
            {
                _OnDeath();
            }
        }

        public virtual void Run()
        {
        }
        
        public virtual void Hit()
        {
        }

        protected virtual void _OnAttack(Transform target)
        {
            _attacking = true;
            _minion.AttackPhase = c_StartAttack;
        }

        protected virtual void _OnDeath()
        {
        }
    }
}
