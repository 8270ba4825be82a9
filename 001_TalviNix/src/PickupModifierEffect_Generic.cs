/*
 * Plays its activation effect once, locally, when it is set up, at the effect's position and
 * attached to its transform; it has no refresh or end logic of its own.
 */
using UnityEngine;

namespace TalviNix
{
    public class PickupModifierEffect_Generic : ModifierEffect
    {
        public GameFxAssetReference activation;

        public override void Setup(ModifierStack modifierStack, ModifierParameters parameters)
        {
            base.Setup(modifierStack, parameters);
            GameManagers.Fx.Play(FxTarget.Local, activation,
                new GameFxManager.PlayFxData(_modifierStack.Id, new Vector3[] {transform.position}), out _,
                transform);
        }
    }
}
