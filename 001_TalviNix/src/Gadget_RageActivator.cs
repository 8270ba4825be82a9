/*
 * Hero gadget that triggers a rage attack once the rage resource is full. On the local player it
 * stays unusable until rage reaches its maximum. Using it asks the effect, through the controller,
 * to activate rage, and the effect's startRageAttack event then plays the weapon's rage attack for
 * the configured level. Setup resolves the rage aura modifier id, whose presence on the modifier
 * stack counts as still playing. Stop asks the effect to remove rage modifiers and halts the
 * attack actions.
 */
namespace TalviNix
{
    using UnityEngine;
    using Assets;

    public class Gadget_RageActivator : Gadget
    {
        private const int c_CommandId_ActivateRage = 2;

        public HeroRageLevel rageLevel;
        public HeroClassType classType;
        public DataAssetReference modifierParams;

        private int _rageLevelReq;
        private int _rageAuraModifId;

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            (avatar as HeroAvatar).SelectableGadget = this;
            // Remote avatars are marked usable right away; the local one waits for full rage.
            if(!avatar.IsLocalPlayer)
                canBeUsed = true;
            else
                canBeUsed = false;
            // The modifier is looked up by the asset's name, and the id is kept for IsPlaying.
            MatchMode.Parameters.GetModifier(modifierParams.name, out _rageAuraModifId);

            _commandIdEventData.commandId = (int)GadgetEffect_RageActivator.RageActivatorEffects.ragePointsSetup;
			_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
        }

        public override void PlayAction(int actionId)
        {
            if(!CanBeUsed)
                return;

            _rageLevelReq = (int) rageLevel;
		    // Only the controlling instance sends the activation, using the fixed command id 2.
		    if(_avatar.AvatarState.isController)
		    {
                _commandIdEventData.commandId = c_CommandId_ActivateRage;
		        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
            }
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            base.ItemEffectEventHandler(effectEvent, data);

            if(effectEvent == (int)GadgetEffect_RageActivator.RageActivatorEffects.startRageAttack)
            {
                _rageLevelReq = (int) rageLevel;
                // Levels 1 to 3 map to the three rage attacks; any other value plays nothing.
                switch(_rageLevelReq)
                {
                    case 1:
                        _avatar.Weapon.PlayAction((int)HeroWeapon.WeaponAction.RageAttack_1);
                        break;
                    case 2:
                        _avatar.Weapon.PlayAction((int)HeroWeapon.WeaponAction.RageAttack_2);
                        break;
                    case 3:
                        _avatar.Weapon.PlayAction((int)HeroWeapon.WeaponAction.RageAttack_3);
                        break;
                }
            }
            else if(effectEvent == (int)GadgetEffect_RageActivator.RageActivatorEffects.resyncRageAmmount)
            {
                // The data must be a FloatEventData; the received amount overwrites the avatar's
                // rage points.
                var floatData = data as FloatEventData;
                _avatar.AvatarState.RagePoints = floatData.value;
            }
        }

        public override bool IsPlaying()
        {
            return _avatar.Weapon.IsActionPlaying((int)HeroWeapon.WeaponAction.RageAttack_1) ||
                   _avatar.Weapon.IsActionPlaying((int)HeroWeapon.WeaponAction.RageAttack_2) ||
                   _avatar.AvatarState.ModifierStack.GetModifierById(_rageAuraModifId) != null;
        }

        public override void ResourceChangedHandler(AvatarState.Resource resource, float previous, float current, float max)
        {
            base.ResourceChangedHandler(resource, previous, current, max);

            // Non-local avatars ignore resource changes and keep their usable state from Setup.
            if(!_avatar.IsLocalPlayer)
                return;

            if(resource == AvatarState.Resource.Rage)
            {
                // For example, 100 of 100 rage enables the gadget, and any drop below the maximum
                // disables it again.
                if(current >= max)
                {
                    CanBeUsed = true;
                }
                else
                {
                    CanBeUsed = false;
                }
            }
        }


        public override void Stop()
        {
            base.Stop();

            // The event is raised through the delegate directly, and only when it has subscribers.
            if(_avatar.OnTriggerItemEvent != null)
            {
                _commandIdEventData.commandId = (int)GadgetEffect_RageActivator.RageActivatorEffects.removeRageModifiers;
                _avatar.OnTriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
            }

            _avatar.Weapon.StopAction((int)HeroWeapon.WeaponAction.Attack);
            _avatar.Weapon.StopAction((int)HeroWeapon.WeaponAction.RageAttack_1);
            _avatar.Weapon.StopAction((int)HeroWeapon.WeaponAction.RageAttack_2);
            _avatar.Weapon.StopAction((int)HeroWeapon.WeaponAction.RageAttack_3);
        }
    }

}
