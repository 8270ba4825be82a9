/*
 * Raises the hero's maximum health on setup and again on each refresh, both through _Use.
 */
using UnityEngine;

namespace TalviNix
{
    public class HeroModifier_LevelUp_Health : Modifier
    {
        override public void Setup(int id, ModifierStack modifierStack) {
            base.Setup(id, modifierStack);
            _Use();
        }

        public override void Refresh() {
            base.Refresh();
            _Use();
        }

        private void _Use() {
            // Hit points are read before the multiplier changes, then scaled by the same
            // increment. With 80 hit points and an increment of 0.25, the max multiplier rises by
            // 0.25 and 20 hit points are added.
            var previousHitPoints = _modifierStack.GetResource(ModifierStack.ModifiableParameters.HitPoints);
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.MaxHitpointsMultiplier,
                ((HeroModifierParams_LevelUp_Health) _parameters).levelUpHealthMultiplierAdditive);
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.HitPoints,
                ((HeroModifierParams_LevelUp_Health) _parameters).levelUpHealthMultiplierAdditive * previousHitPoints);
        }
    }
}
