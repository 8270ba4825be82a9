/*
 * Client-side ability slot that turns the owner's Cooldown_Base resource into readiness, shows
 * that readiness through an aura effect, and tints its three effect objects with a color. Setup
 * replaces the three effect prefab fields with instantiated children, so later color and
 * visibility changes act on those copies. For the local player, cooldown updates and OnEnable go
 * through _CheckStatus into the CanBeUsed setter, which also shows or hides the aura. For remote
 * avatars the aura is toggled straight from the cooldown value. A RefreshCooldown effect event
 * writes the sent float into the avatar state's CooldownRemaining.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
	public class AbilityItem : Gadget, IColorable {
		public GameObject			abilityAuraFx;
		public GameObject			abilityActivationFx;
		public GameObject			abilityDeactivationFx;

		protected bool				_isPlaying;
		protected Color				colorableColor					= Color.white;
		protected float				_cooldownResource;

		public override bool CanBeUsed
		{
			// Combines the stored flag with _isPlaying, so the ability reads as unusable while
			// playing even when the flag is set.
			get { return base.CanBeUsed && !_isPlaying; }
			protected set
			{ 
				base.CanBeUsed = value; 
				if( abilityAuraFx != null) abilityAuraFx.SetActive( value);
			}
		}

		public Color ColorableColor
		{
			get { return colorableColor; }
			set {
				colorableColor = value;
				// Before an avatar is assigned, the color is only stored and is not passed on to
				// the effects.
				if( _avatar == null)
					return;

				if (abilityAuraFx)
				{
					var colorable = abilityAuraFx.GetComponent<IColorable>();
					if (colorable != null) colorable.ColorableColor = colorableColor;
				}
				if (abilityActivationFx)
				{
					var colorable = abilityActivationFx.GetComponent<IColorable>();
					if (colorable != null) colorable.ColorableColor = colorableColor;
				}
				if (abilityDeactivationFx)
				{
					var colorable = abilityDeactivationFx.GetComponent<IColorable>();
					if (colorable != null) colorable.ColorableColor = colorableColor;
				}
			}
		}

		private void OnEnable()
		{
			if (_avatar && _avatar.IsLocalPlayer)
			{
				_CheckStatus();
			}
		}

		private void OnDisable()
		{
			if (_avatar && _avatar.IsLocalPlayer)
			{
				CanBeUsed = false;
			}
		}

		// Setup
		public override void Setup( Avatar avatar)
		{
			base.Setup( avatar);

			if( abilityAuraFx)
				abilityAuraFx = Instantiate( abilityAuraFx, transform);
			if( abilityActivationFx)
				abilityActivationFx = Instantiate( abilityActivationFx, transform);
			if (abilityDeactivationFx)
				abilityDeactivationFx = Instantiate(abilityDeactivationFx, transform);
		}

		public override bool IsPlaying()
		{
			return _isPlaying;
		}

		public override void ResourceChangedHandler(AvatarState.Resource resource, float previous, float current, float max)
		{
			base.ResourceChangedHandler(resource, previous, current, max);

			if (resource != AvatarState.Resource.Cooldown_Base)
				return;

			// Cached so that _CheckStatus, which OnEnable also runs, can judge readiness without
			// waiting for a new resource event.
			_cooldownResource = current;

			if (!_avatar.IsLocalPlayer)
			{
				if (current <= 0f)
				{
					if (abilityAuraFx != null) abilityAuraFx.SetActive(true);
				}
				else
				{
					if (abilityAuraFx != null) abilityAuraFx.SetActive(false);
				}
			}
			else if (enabled)
			{
				_CheckStatus();
			}
		}

		private void _CheckStatus()
		{
			// The ability is ready only at zero or below; a remaining cooldown of 0.3, for
			// example, keeps it unusable and hides the aura.
			CanBeUsed = _cooldownResource <= 0;
		}

		public override void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			// On cooldown data
			if (effectEvent == AbilityItemEffect.c_ItemEffectEvent_RefreshCooldown)
			{
				FloatEventData cData = data as FloatEventData;
				if (cData == null) return;

				_avatar.AvatarState.CooldownRemaining = cData.value;
			}
		}
	}
}
