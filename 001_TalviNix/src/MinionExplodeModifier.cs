/*
 * A modifier variant of the exploding aggro minion. If still attacking after attackDuration, it
 * finishes the phase, spawns modifierTrigger for one physics step and marks the minion Dead.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class MinionExplodeModifier : MinionAggroAttack
    {
        
        #region Unity Methods

        public GameObject modifierTrigger;
        
        #endregion
        
        #region Attack Methods
        
        protected override void _OnAttack(Transform target) {
            base._OnAttack(target);
            StartCoroutine(_Explode(_minion.Parameters.attackDuration));
        }

        private IEnumerator _Explode(float time) {
            var startTime = Time.time;
            // Ends early if Stop clears _attacking. Unlike MinionExplode, there is no hit-point
            // check and no guard against overlapping countdowns.
            yield return new WaitWhile(() => _attacking && Time.time - startTime < time);
            if (_attacking) {
                _minion.AttackPhase = c_FinishAttack;
                
                if (modifierTrigger) {
                    var go = Instantiate(modifierTrigger, transform);
                    
                    yield return new WaitForFixedUpdate();
                    Destroy(go);
                }

                _minion.State = Actor.States.Dead;
            }
        }

        #endregion
        
    }
}
