/*
 * Forwards each modifier its trigger applies to the projectile's client effect as a command
 * carrying the modifier id and the receiver's owner id.
 */
using UnityEngine;

namespace TalviNix
{
    public class RopeProjectile : Projectile
    {
        [Header("Modifier Trigger")] 
        public ModifierTrigger modifierTrigger;

        protected override void Awake()
        {
            base.Awake();
            modifierTrigger.OnModifierAdded += OnModifierAdded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            modifierTrigger.OnModifierAdded -= OnModifierAdded;
        }

        private void OnModifierAdded(DamageReceiver damageReceiver, int modifierId)
        {
            if (_owner && _clientFxId != GameFxManager.c_InvalidId)
            {
                // Only runs while an owner and a flight effect id exist. The modifier id is
                // narrowed to ushort and the owner id to short.
                GameManagers.Fx.Command(
                    FxTarget.Everyone, 
                    _clientFxId,
                    new GameFxManager.CommandFxData((ushort) modifierId, (short)damageReceiver.OwnerId.Value)
                    );
            }
        }
    }
}
