/*
 * Hatchet weapon that alternates throwing hands over a light combo. _attkHandCombo holds the next
 * hand as a combo level: 1 or 2. Attack phases and launches flip it. PlayAction sends it to the
 * animator when a light attack starts. The reset actions set _comboReset. While it is set, the
 * controller is told phase 0 and launches stop re-sending the hand.
 */
namespace TalviNix {
    public class HeroWeapon_Hatchets : HeroWeapon_Ranged {
        private int _attkHandCombo = 1;
        
        private bool _comboReset;

        protected override void _OnAttackPhaseChanged(int phase) {
            base._OnAttackPhaseChanged(phase);

            if (_avatar.IsLocalPlayer) {
                if (phase == 1 || phase == 2)
                    _attkHandCombo = phase == 1 ? 2 : 1;
                // While a reset is pending, the controller sees phase 0.
                _controller.ComboPhase = _comboReset ? 0 : phase;
            }
        }

        public override bool CanBeInterruptedBy(int actionId) {
            switch ((WeaponAction) actionId) {
                case WeaponAction.Attack:
                    return !_heavyAttack && base.CanBeInterruptedBy(actionId);
                case WeaponAction.AttackReset:
                    return _attack && base.CanBeInterruptedBy(actionId);
                case WeaponAction.HeavyAttackReset:
                    return _heavyAttack && base.CanBeInterruptedBy(actionId);
                default:
                    return base.CanBeInterruptedBy(actionId);
            }
        }

        public override void PlayAction(int actionId) {
            switch ((WeaponAction) actionId) {
                case WeaponAction.AttackReset:
                case WeaponAction.HeavyAttackReset:
                    _comboReset = true;
                    break;
                case WeaponAction.HeavyAttack:
                    // A heavy attack sends the Reset combo level and leaves the hand choice
                    // unchanged.
                    _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroAttackActions.Reset));
                    break;
                case WeaponAction.Attack:
                    // A new light attack clears any pending reset and starts from the queued hand.
                    _comboReset = false;
                    _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(_attkHandCombo));
                    break;
            }

            // Every action, including the resets, still goes through the base class.
            base.PlayAction(actionId);
        }

        protected override void LaunchSimple(bool alternateWeapon, bool heavy) {
            // Ready comboHit dir
            if (_avatar.IsLocalPlayer) {
                // A throw from the alternate weapon queues hand 1, and any other throw queues hand
                // 2.
                _attkHandCombo = alternateWeapon ? 1 : 2;
                // The next hand is re-sent only while a light combo continues, with no heavy
                // attack and no pending reset.
                if (!_comboReset && !_heavyAttack && _attack) {
                    _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(_attkHandCombo));
                }
            }
            
            base.LaunchSimple(alternateWeapon, heavy);
        }
    }
}
