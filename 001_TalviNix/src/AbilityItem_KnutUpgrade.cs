/*
 * Client-side control for the Knut upgrade ability. It registers itself as the hero's ability
 * item, starts disabled, and turns use requests into Play and Stop commands for the effect. The
 * effect's confirmed rStart and rStop events then drive the upgrade behaviour and the activation
 * and deactivation effects.
 */
namespace TalviNix
{
    using UnityEngine;
    using Utils;

    public class AbilityItem_KnutUpgrade : AbilityItem
    {
        private AbilityItemParams_KnutUpgrade _config;
	    
	    private AvatarBehaviour _upgradeBehaviour;

        public override void Setup(Avatar avatar)
        {
            // After base setup, the avatar, which must be a HeroAvatar, takes this as its ability
            // item.
            base.Setup(avatar);
            (_avatar as HeroAvatar).AbilityItem = this;

            _config = (AbilityItemParams_KnutUpgrade) _parameters;
	        _upgradeBehaviour = _avatar.GetBehaviour(typeof(HeroBehaviour_Upgrade));
            HeroBehaviour_ActivableRageGadget heroBehaviour = (HeroBehaviour_ActivableRageGadget) _avatar.GetBehaviour(typeof(HeroBehaviour_ActivableRageGadget));
           
	        ColorableColor = _avatar.PlayerCharacter.RoomPlayer.Description.color;
	        // The item stays unusable until something else enables it; PlayAction does nothing
	        // meanwhile.
	        CanBeUsed = false;
            abilityAuraFx.SetActive(false);
            abilityActivationFx.SetActive(false);
            abilityDeactivationFx.SetActive(false);
        }
		
        public override void PlayAction(int actionId)
        {
            if(!CanBeUsed)
                return;

            _commandIdEventData.commandId = (int)GadgetEffect.ItemEvents.Play;
			_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            base.ItemEffectEventHandler(effectEvent, data);

            // The _isPlaying guard turns repeated rStart or rStop events into no-ops, so the
            // behaviour is started and stopped once per activation.
            if(effectEvent == (int) GadgetEffect.ItemEvents.rStart && !_isPlaying)
            {
	            _isPlaying = true;
                if(_upgradeBehaviour)
	                _upgradeBehaviour.Play(null);
				if(abilityActivationFx != null)
            	abilityActivationFx.SetActive(true);
            	if(abilityActivationFx != null)
                	abilityDeactivationFx.SetActive(false); 
                return;
            }

            else if(effectEvent == (int) GadgetEffect.ItemEvents.rStop && _isPlaying)
            {
	            _isPlaying = false;
				if(abilityActivationFx != null)
					abilityActivationFx.SetActive(false);
				if(abilityDeactivationFx != null)
					abilityDeactivationFx.SetActive(true);

	            if(_upgradeBehaviour)
		            _upgradeBehaviour.Stop();
            }
        }

        public override void Stop ()
        {
            base.Stop ();
            // Stop reuses the shared command data object, overwriting any command id that
            // PlayAction set.
            _commandIdEventData.commandId = (int)GadgetEffect.ItemEvents.Stop;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
        }
    }
}
