/*
 * Marks an attack finished when the minion's geometry raises an animator event named
 * attackEventName. Initialize subscribes to the AnimatorEventReceiver found under the geometry.
 * Without a receiver, the phase is never set here.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace TalviNix {
    public class MinionEventAttack : MinionAttack {
        public string attackEventName = "";

        public override void Initialize() {
            base.Initialize();

            var animEvents = _minion.Geometry.GetComponentInChildren<AnimatorEventReceiver>();
            if (animEvents) {
                animEvents.OnAnimatorEvent += _OnAnimatorEvent;
            }
        }

        private void _OnAnimatorEvent(string eventName) {
            if (eventName == attackEventName) {
                _OnEventAttack();
            }
        }

        protected virtual void _OnEventAttack() {
            _minion.AttackPhase = c_FinishAttack;
        }
    }
}
