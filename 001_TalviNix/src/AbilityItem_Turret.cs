/*
 * Drives the turret ability on the item side. PlayAction sends spawnTurret and marks the item
 * unusable, Stop sends killTurret, and events from AbilityItemEffect_Turret set _isPlaying and
 * show or hide powerLossHud. The HUD is shown on power-off and hidden on power-on, on turret
 * inactive and in Setup. LateUpdate turns it toward the game camera while visible.
 */
using UnityEngine;
using TalviNix;
using TalviNix.Assets;


namespace TalviNix
{
	public class AbilityItem_Turret : AbilityItem
	{
		/// <summary>
		/// Indicator shown while the turret reports power off.
		/// </summary>
		public GameObject powerLossHud;

		override public void Setup(Avatar avatar)
		{
			base.Setup(avatar);

			(_avatar as HeroAvatar).AbilityItem = this;

			HeroBehaviour_ActivableRageGadget activableBehaviour = (HeroBehaviour_ActivableRageGadget)_avatar.GetBehaviour(typeof(HeroBehaviour_ActivableRageGadget));
			ColorableColor = _avatar.PlayerCharacter.RoomPlayer.Description.color;
			powerLossHud.gameObject.SetActive(false);
			CanBeUsed = false;
			abilityAuraFx.SetActive(false);
		}

		override public void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			base.ItemEffectEventHandler(effectEvent, data);
			if (effectEvent == (int)AbilityItemEffect_Turret.ItemEvents.rTurretActive)
			{
				_isPlaying = true;
			}
			else if(effectEvent == (int)AbilityItemEffect_Turret.ItemEvents.rTurretInactive)
			{
				powerLossHud.gameObject.SetActive(false);
				_isPlaying = false;
			}
			else if(effectEvent == (int)AbilityItemEffect_Turret.ItemEvents.rTurretPowerOn)
			{
				powerLossHud.gameObject.SetActive(false);
			}
			else if(effectEvent == (int)AbilityItemEffect_Turret.ItemEvents.rTurretPowerOff)
			{
				powerLossHud.gameObject.SetActive(true);
			}
		}

		override public void PlayAction(int actionId)
		{
			if (CanBeUsed)
			{
				_commandIdEventData.commandId = (int)AbilityItemEffect_Turret.ItemEvents.spawnTurret;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);

				CanBeUsed = false;
				if (abilityActivationFx != null)
					abilityActivationFx.SetActive(true);
			}
		}
		
		override public void Stop()
		{
			base.Stop();
			_commandIdEventData.commandId = (int)AbilityItemEffect_Turret.ItemEvents.killTurret;
			_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
		}

		/// <summary>
		/// Skipped when there is no GameCamera instance or the HUD is hidden.
		/// </summary>
		private void LateUpdate()
		{
			if (GameCamera.instance && powerLossHud.activeInHierarchy)
			{
				GameCamera.instance.FaceMe(powerLossHud.transform);
			}
		}
	}
}
