/*
 * Client side of the whirlwind. A use request becomes a start command, and the effect's rStart and
 * rStop events toggle the whirlwind behaviour, the activation effects and, on the local player, a
 * movement coroutine. While running, that coroutine disables normal movement and drives the hero
 * at a fixed speed. It steers toward stick input, bounces off collisions reported by a trigger
 * relay, and flees the boss while mega-damaged. rDamage events show an estimated damage number
 * locally.
 */
namespace TalviNix
{
    using System.Collections;
    using UnityEngine;
    using Utils;

    public class AbilityItem_Whirlwind : AbilityItem
    {
        public PerFrameTriggerRelay specialAttackTrigger;

        private HeroController _controller;
        private AbilityItemParams_Whirlwind _config;
        private Collision _specialCollisionData;
        private bool _specialCollisionFlag;
        private AvatarBehaviour _wwBehaviour;

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            (_avatar as HeroAvatar).AbilityItem = this;

            _config = (AbilityItemParams_Whirlwind) _parameters;

            var matHelper = _avatar.Geometry.GetComponent<PlayerColorMaterialHelper>();
            if(matHelper != null)
                matHelper.ColorSetup(_avatar.PlayerCharacter.RoomPlayer.Description.color);

            // Only the local player gets a controller, so only it runs the steering coroutine and
            // changes the movement-disabling count.
            if(avatar.IsLocalPlayer)
                _controller = HeroController.Get(avatar.PlayerCharacter);

            HeroBehaviour_ActivableRageGadget heroBehaviour = (HeroBehaviour_ActivableRageGadget) _avatar.GetBehaviour(typeof(HeroBehaviour_ActivableRageGadget));

            if(abilityActivationFx != null)
                abilityActivationFx.SetActive(false);
            if(abilityDeactivationFx != null)
                abilityDeactivationFx.SetActive(false);

            ColorableColor = _avatar.PlayerCharacter.RoomPlayer.Description.color;
            CanBeUsed = false;
            abilityAuraFx.SetActive(false);
            _wwBehaviour = _avatar.GetBehaviour(typeof(HeroBehaviour_Whirlwind));
        }
		/// <summary>
		/// Translation and evasion cannot interrupt the whirlwind; other actions fall back to the
		/// base rule.
		/// </summary>
		public override bool CanBeInterruptedBy (int actionId)
		{
			if (actionId == (int)HeroAvatar.AvatarEvent.Translate) 
				return false;
			if (actionId == (int)HeroAvatar.AvatarEvent.Evade) 
				return false;

			return base.CanBeInterruptedBy (actionId);
		}

		public override void PlayAction(int actionId)
        {
            if(!CanBeUsed)
                return;

            // The effect checks the cooldown and replies with a cooldown refresh if it refuses the
            // start.
            _commandIdEventData.commandId = (int)AbilityItemEffect_Whirlwind.ItemEvents.startWirlwind;
			_avatar.TriggerItemEvent((int) AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
        }

	    public override void Stop()
	    {
	        base.Stop();

            // Only the local player sends the stop command, and only while playing.
            if(_avatar.IsLocalPlayer && IsPlaying())
            {
		        _commandIdEventData.commandId = (int)AbilityItemEffect_Whirlwind.ItemEvents.stopWirlwind;
				_avatar.TriggerItemEvent((int) AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
	        }
        }

	    public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            base.ItemEffectEventHandler(effectEvent, data);

            if(effectEvent == (int) AbilityItemEffect_Whirlwind.ItemEvents.rStart && !_isPlaying)
            {
                if(_wwBehaviour != null)
                    _wwBehaviour.Play(null);
	            // This is set before starting WwRoutine, because the routine's loop runs only
	            // while _isPlaying is true.
	            _isPlaying = true;
                if(_controller)
                    StartCoroutine(WwRoutine());
                if(abilityActivationFx != null)
                    abilityActivationFx.SetActive(true);
                if(abilityDeactivationFx != null)
                    abilityDeactivationFx.SetActive(false);
                return;
            }

            else if(effectEvent == (int) AbilityItemEffect_Whirlwind.ItemEvents.rStop && _isPlaying)
            {
                if(_wwBehaviour != null)
                    _wwBehaviour.Stop();
	            _isPlaying = false;
                // This balances the increment in WwRoutine; the routine itself exits on its next
                // fixed step once _isPlaying is false.
                if(_controller)
                    _controller.MovementDisablingFlags--;
                if(abilityDeactivationFx != null)
                    abilityDeactivationFx.SetActive(true);
                if(abilityActivationFx != null)
                    abilityActivationFx.SetActive(false);
                return;
            }

            else if(effectEvent == (int)AbilityItemEffect_Whirlwind.ItemEvents.rDamage)
            {
                 if(!_avatar.IsLocalPlayer)
                    return;
                 var effectId = 0;
                 // The number is a local estimate of a third of config damage (e.g. 40 gives 13),
                 // not the amount the effect applied.
                 GameManagers.Fx.Play(FxTarget.Local, GameManagers.Fx.damageNumbers, new GameFxManager.PlayFxData( _avatar.AvatarState.Id, new Vector3[]{transform.position}) {dmgData = new GameFxManager.DamageFxData(){dmgType = (int)DamageType.AreaDamage, damage = Mathf.RoundToInt(_config.damage*0.33f)}}, out effectId);
            }
        }

		private IEnumerator WwRoutine ()
		{
		    specialAttackTrigger.OnCollisionStayCallback += SpecialCollisionEnter;
            // The relay trigger follows the hero 2 units up on every fixed step.
            specialAttackTrigger.gameObject.transform.position = transform.position + Vector3.up * 2f;
		    specialAttackTrigger.gameObject.SetActive(true);
		    var direction = transform.forward;
            var toDirection = Vector3.zero;
            _controller.MovementDisablingFlags++;

            while(_isPlaying)
            {
                specialAttackTrigger.gameObject.transform.position = transform.position + Vector3.up * 2f;
		        if(_specialCollisionFlag)
		        {
		            _specialCollisionFlag = false;
					if(_specialCollisionData != null)
		            {
						// When the heading does not point clearly along the flattened contact
						// normal (dot at most 0.05), the hero is sent horizontally straight away
						// from the contact point.
						if(Vector3.Dot(direction, _specialCollisionData.contacts[0].normal.WithY(0f).normalized) <= .05f)
						{
						    direction = (transform.position - _specialCollisionData.contacts[0].point).WithY(0f).normalized;
						}
						_specialCollisionData = null;
		            }
		        }
                else
		        {
		            // With no pending collision, the heading turns toward stick input by a Slerp
		            // fraction of specialTurn × fixedDeltaTime per step; e.g. 5 × 0.02 covers a
		            // tenth of the remaining angle.
		            toDirection = _controller.Direction.WithY(0f);
                    // Zero input keeps the current heading.
                    if(toDirection != Vector3.zero)
                    {
                        toDirection.Normalize();
                        direction = Vector3.Slerp(direction, toDirection, _config.specialTurn*Time.fixedDeltaTime);
                    }
                }

		        if(!((HeroGeometry) _avatar.Geometry).IsMegaDamaged)
		        {
		            _controller.MoveVelocity(direction.normalized * _config.speed);
		        }
		        else
		        {
		            // While mega-damaged, the heading is forced straight away from the boss.
		            direction = (transform.position - PlayerEntity.bossPlayer.transform.position).WithY(0f).normalized;
		            _controller.MoveVelocity(direction.normalized * _config.speed);
		        }
		        // The loop steps on the physics tick, which matches the fixedDeltaTime used for
		        // turning.
		        yield return new WaitForFixedUpdate();
            }
		    specialAttackTrigger.gameObject.SetActive(false);
		    specialAttackTrigger.OnCollisionStayCallback -= SpecialCollisionEnter;
        }

	    private void SpecialCollisionEnter(Collision other)
	    {
	        // Only one collision is kept until the loop consumes the flag, and the hit effect
	        // plays at that collision's first contact point.
	        if(_specialCollisionFlag)
	            return;

		    var targetFxId = ((AbilityItemParams_Whirlwind) _parameters).hit;
            var effectId = 0;
	        GameManagers.Fx.Play(FxTarget.Local, targetFxId, new GameFxManager.PlayFxData(_avatar.AvatarState.Id, new Vector3[] { other.contacts[0].point }), out effectId);
            _specialCollisionFlag = true;
		    _specialCollisionData = other;
	    }
	}
}
