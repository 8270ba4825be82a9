/*
 * Drives the smoke-trap ability on the item side. The local player's PlayAction sends
 * activationReq, and every instance plays the smoke behaviour and marks itself unusable. When the
 * effect answers with activate, the item plays the behaviour, hooks the geometry's animator events
 * and sets _isPlaying. Each "PlaceBomb" animator event on the local player then sends
 * placeBombReq. deactivate stops the behaviour and unhooks the handler, and Stop sends
 * deactivationReq from the local player.
 */
using UnityEngine;


namespace TalviNix
{
	public class AbilityItem_SmokeTraps : AbilityItem
	{
		private HeroBehaviour_SmokeTraps _smokeBehaviour;

		override public void Setup(Avatar avatar)
		{
			base.Setup(avatar);
			(_avatar as HeroAvatar).AbilityItem = this;
			HeroBehaviour_ActivableRageGadget activableBehaviour = (HeroBehaviour_ActivableRageGadget)_avatar.GetBehaviour(typeof(HeroBehaviour_ActivableRageGadget));
			_smokeBehaviour = (HeroBehaviour_SmokeTraps)_avatar.GetBehaviour(typeof(HeroBehaviour_SmokeTraps));

			ColorableColor = _avatar.PlayerCharacter.RoomPlayer.Description.color;
			CanBeUsed = false;
			abilityAuraFx.SetActive(false);
		}

		/// <summary>
		/// Overridden so the aura effect follows usability: shown while the item can be used,
		/// hidden otherwise.
		/// </summary>
		public override bool CanBeUsed
		{
			get
			{
				return base.CanBeUsed;
			}
			protected set
			{
				base.CanBeUsed = value;
				if (abilityAuraFx != null)
					abilityAuraFx.SetActive(value);
			}
		}

		override public void PlayAction(int actionId)
		{
			if (CanBeUsed)
			{
				if (_avatar.IsLocalPlayer)
				{
					_commandIdEventData.commandId = (int)AbilityItemEffect_SmokeTraps.ItemEvents.activationReq;
					_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
				}
				_smokeBehaviour.Play(null);
				CanBeUsed = false;
				if (abilityActivationFx != null)
					abilityActivationFx.SetActive(true);
			}
		}


		/// <summary>
		/// Ids equal to activate (2) or deactivationReq (1) refuse interruption; any other id falls
		/// back to the base rule.
		/// </summary>
		public override bool CanBeInterruptedBy(int actionId)
		{
			if (actionId == (int)AbilityItemEffect_SmokeTraps.ItemEvents.activate)
			{
				return false;
			}

			if (actionId == (int)AbilityItemEffect_SmokeTraps.ItemEvents.deactivationReq)
			{
				return false;
			}

			return base.CanBeInterruptedBy(actionId);
		}

		public override void Stop()
		{
			
			base.Stop();
			if (_avatar.IsLocalPlayer)
			{
				_commandIdEventData.commandId = (int)AbilityItemEffect_SmokeTraps.ItemEvents.deactivationReq;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
			}
			
		}

		public void AnimEventHandler(string eventName)
		{
			if (_avatar.IsLocalPlayer && IsPlaying() && eventName.Equals("PlaceBomb"))
			{
					_commandIdEventData.commandId = (int)AbilityItemEffect_SmokeTraps.ItemEvents.placeBombReq;
					_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
			}
		}
		override public void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			base.ItemEffectEventHandler(effectEvent, data);
			// The _isPlaying guards keep AnimEventHandler from being subscribed twice, or removed
			// when it was never added.
			if(effectEvent == (int)AbilityItemEffect_SmokeTraps.ItemEvents.activate && !_isPlaying)
			{
				_smokeBehaviour.Play(null);
				_avatar.Geometry.OnAnimatorEvent += AnimEventHandler;
				_isPlaying = true;
			}
			else if(effectEvent == (int)AbilityItemEffect_SmokeTraps.ItemEvents.deactivate && _isPlaying)
			{
				_isPlaying = false;
				_smokeBehaviour.Stop();
				_avatar.Geometry.OnAnimatorEvent -= AnimEventHandler;
			}
		}
	}
}
