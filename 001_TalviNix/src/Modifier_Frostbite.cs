/*
 * Deals damage over time. A countdown that starts at damageTickRate drops by the frame time on
 * each update; when it reaches zero, the modifier deals a share of hit points and rewinds by one
 * interval. Avatar-state stacks lose a share of their max hit points, actor stacks a share of
 * their current hit points.
 */
using UnityEngine;

namespace TalviNix
{
    public class Modifier_Frostbite : Modifier
    {
        private ModifierParams_Frostbite _frostbiteConfig;

        private float _lastTickTime;
        private ActorModifierStack _actorStack;
        private AvatarStateModifierStack _stateStack;

        public override void Setup(int id, ModifierStack modifierStack) {
            base.Setup(id, modifierStack);
            _frostbiteConfig = _parameters as ModifierParams_Frostbite;
            // The first tick comes one full interval after setup.
            _lastTickTime = _frostbiteConfig.damageTickRate;
            // The stack is tried as an avatar-state stack first and cast to an actor stack only if
            // that fails. If both casts fail, no damage is dealt.
            _stateStack = _modifierStack as AvatarStateModifierStack;
            if(_stateStack == null) {
                _actorStack = _modifierStack as ActorModifierStack;
            }
        }
        protected override void OnUpdate() {
            _lastTickTime -= Time.deltaTime;
            if (_lastTickTime <= 0f)
            {
                // Adding the interval rather than resetting keeps any overshoot. With a 1 second
                // rate, a frame that ends at -0.2 puts the next tick 0.8 seconds later. Only one
                // tick happens per update.
                _lastTickTime += _frostbiteConfig.damageTickRate;
                _DealDamage();
            }
        }
        private void _DealDamage()
        {
            if(_stateStack != null) {
                var dmg = _stateStack.GetAvatarState().MaxHitPoints * _frostbiteConfig.hpPercDamagePerTick;
                _stateStack.ReceiveDamage(EntityId.Invalid, dmg, DamageType.Debuff);
            }
            else if(_actorStack != null) {
                // Current hit points fall with every tick, so each tick is smaller than the last.
                // At 0.1 starting from 100, the ticks are 10, then 9, then 8.1.
                var dmg = _actorStack.GetActor().HitPoints * _frostbiteConfig.hpPercDamagePerTick;
                _actorStack.ReceiveDamage(EntityId.Invalid, dmg, DamageType.Debuff);
            }
        }
    }
}
