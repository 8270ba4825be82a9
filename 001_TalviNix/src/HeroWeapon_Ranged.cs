/*
 * Turns animator events into projectile launches for ranged weapons. Named events hide or show
 * thrown weapon geometry on every instance. On the local player only, they fill one reused launch
 * payload with asset id, rage level, heavy flag, target, range, height and start positions, then
 * send it to the weapon effect through TriggerItemEvent. Attack and heavy routines wait for the
 * attack phase to leave 0 and return to it before stopping. Rage routines time levels 1 to 3, and
 * level 2 also locks controller movement, events and evades while it runs. StopAction restores
 * hidden geometry and undoes rage roots and locks.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class HeroWeapon_Ranged : HeroWeapon
    {
        /// <summary>
        /// Slots of the launch payload: LaunchProjectile's effect reads ids as damage type, rage
        /// level and heavy flag, and data as count, target, range, height and start positions.
        /// </summary>
        protected enum LaunchCommand
        {
            ProjectileAssetId = 0,
            AttackRageLevel = 1,
            HeavyAttack = 2,
            /// <summary>
            /// ProjectileCount and GroundPositionX index the data array, while the first three
            /// entries index the ids array, so the equal numbers do not collide.
            /// </summary>
            ProjectileCount = 0,
            GroundPositionX = 1,
            /// <summary>
            /// NumParams is the data length used by SendLaunch: count 1, target 3, range and height
            /// 2, start 3 and second start 3, which makes 12.
            /// </summary>
            NumParams = 12
        }

        /// <summary>
        /// Combo levels sent to the animator with HeroGeometry.AnimationEvent.ComboLevel; 0 ends
        /// the attack, as HeroWeapon's reset sends it.
        /// </summary>
        protected enum HeroAttackActions
        {
            None = 0,
            Reset = 0,
            Light = 1,
            SingleAttackEnded = 2,
            Heavy = 3,
            LaunchCharged = 4
        }

        /// <summary>
        /// Asset ids reuse DamageType values: primary attack for the normal shot, rage attack for
        /// the rope and poison shots.
        /// </summary>
        protected const ushort PROJECTILE_ASSET_ID = (ushort)DamageType.PrimaryAttack;
        protected const ushort PARTICLE_ROPE_ASSET_POOL = (ushort)DamageType.RageAttack;

        protected const string WEAPON_DROP = "WeaponDrop";
        protected const string RELOAD = "Reload";
        protected const string LAUNCH = "Launch";
        protected const string LAUNCH_ALT = "LaunchAlt";
        protected const string LAUNCH_HEAVY = "LaunchHeavy";
        protected const string LAUNCH_ROPE = "LaunchRope";
        protected const string LAUNCH_SPECIAL = "LaunchSpecial";
        protected const string RAGE_EVADE = "RageEvade";
        protected const string RAGE_EVADE_END = "RageEvadeEnd";

        [Header("Ranged Attack")]
		public bool                    attackThrowWeapon;
        public bool                    attackDualWielded;
        public bool                    heavyAttackDualWielded;

        [Header("Level 1 Rage")]
        public float                   rageLevel1Duration = 1f;

        [Header("Level 2 Rage")]
        public bool                    specialAttackThrowWeapon;
        public bool                    specialAttackDualWielded;
         
        /// <summary>
        /// One payload is reused for every launch; each send overwrites only the entries it writes.
        /// </summary>
        private AvatarItem.EffectParamsEventData _launchEventData = new AvatarItem.EffectParamsEventData((int)AvatarItem.ItemEvent.EffectCommandParams, (int)LaunchCommand.NumParams);
        private int _poisonShotsCount;

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            // Runs after base.Setup and replaces _parameters with the match mode's weapon
            // parameters, looked up by this weapon's parameters name.
            _parameters      = MatchMode.Parameters.GetHeroWeapon(parameters.name);
        }

        #region ANIM_EVENTS
        protected virtual void LaunchSimple(bool alternateWeapon, bool heavy)
        {
            // Geometry is hidden on every instance so the thrown weapon disappears for all
            // viewers; only the local player goes on to send the launch.
            if (attackThrowWeapon)
            {                
                if (alternateWeapon && OtherWeaponGeometry)
                {
                    OtherWeaponGeometry.gameObject.SetActive(false);
                }
                else
                {
                    WeaponGeometry.gameObject.SetActive(false);
                }

                // The other weapon is hidden too: for every attack when attackDualWielded is set,
                // or only for heavy attacks with heavyAttackDualWielded.
                if (attackDualWielded || (heavy && heavyAttackDualWielded))
                {
                    OtherWeaponGeometry.gameObject.SetActive(false);
                }
            }

            if (!_avatar.IsLocalPlayer) return;

            _launchEventData.commandId = (ushort)HeroWeaponEffect_Ranged.Events.LaunchProjectile;
            _launchEventData.ids[(int)LaunchCommand.ProjectileAssetId]    = PROJECTILE_ASSET_ID;
            _launchEventData.ids[(int)LaunchCommand.AttackRageLevel]      = (ushort)_rageAttackLevel;
            bool dual = false; _launchEventData.ids[(int)LaunchCommand.HeavyAttack]        = (ushort)(heavy ? 1 : 0);
            // dual follows the same rule as the hiding above, so a second projectile is sent
            // whenever the other weapon was hidden.
            if (heavy && heavyAttackDualWielded) { dual = true; }
            else if (attackDualWielded) { dual = true; }
            SendLaunch(dual, alternateWeapon);
        }

        protected virtual void LaunchRope()
        {
            if (specialAttackThrowWeapon)
            {
	            WeaponGeometry.gameObject.SetActive(false);
	            if (specialAttackDualWielded)
	            {
		            OtherWeaponGeometry.gameObject.SetActive(false);
	            }
            }

            if (!_avatar.IsLocalPlayer) return;

            _launchEventData.commandId = (ushort)HeroWeaponEffect_Ranged.Events.LaunchProjectile;
            _launchEventData.ids[(int)LaunchCommand.ProjectileAssetId]    = PARTICLE_ROPE_ASSET_POOL;
            _launchEventData.ids[(int)LaunchCommand.AttackRageLevel]      = (ushort)_rageAttackLevel;
            // Rope shots are single and come from the main weapon; SendLaunch picks range and
            // height from the current target.
            SendLaunch(false);
        }

	    protected virtual void LaunchPoison()
        {
	        if (specialAttackThrowWeapon) 
	        {
		        WeaponGeometry.gameObject.SetActive(false);
		        if (specialAttackDualWielded)
		        {
			        OtherWeaponGeometry.gameObject.SetActive(false);
		        }
	        }
	        
	        if (!_avatar.IsLocalPlayer) return;
	        // Poison shots are sent only while a light or rage attack is active.
	        if (!_attack && !_rageAttack) return;

            _launchEventData.commandId = (ushort)HeroWeaponEffect_Ranged.Events.LaunchProjectile;
            _launchEventData.ids[(int)LaunchCommand.ProjectileAssetId]    = PARTICLE_ROPE_ASSET_POOL;
            _launchEventData.ids[(int)LaunchCommand.AttackRageLevel]      = (ushort)_rageAttackLevel;
	        if (_inputFeedback && rageAttackVibration != null)
	        {
		        _inputFeedback.PlayVibrationCurve(rageAttackVibration.GetCurve(CurveType.Vibration));
	        }
	        
            var parameters = ((HeroWeaponParams_Ranged)_parameters);
	        // Range climbs from rage2MinDistance toward rage2MaxDistance per shot. With
	        // rage2ShotsCount 4 the fractions are 0, 0.25, 0.5 and 0.75, and Mathf.Lerp clamps any
	        // later shot at the maximum.
	        SendLaunch(specialAttackDualWielded, range: Mathf.Lerp(parameters.rage2MinDistance, parameters.rage2MaxDistance, (float)_poisonShotsCount++ / parameters.rage2ShotsCount));
        }
        #endregion

        /// <summary>
        /// Data layout: data[0] count, data[1..3] target, data[4] range, data[5] height, data[6..8]
        /// start, and data[9..11] a second start only when dual. Any negative range lets the target
        /// decide range and height.
        /// </summary>
        protected virtual void SendLaunch(bool dual, bool alternate = false, int projectileCount = 1, float range = -1)
        {
            _launchEventData.data[(int)LaunchCommand.ProjectileCount] = projectileCount;
            int argCount = (int)LaunchCommand.GroundPositionX;

            // Target position
            AttackTarget target = _controller.GetCurrentTarget(out Vector3 tPos);
            // The target point is sent whether or not a target is returned.
            _launchEventData.data[argCount++] = tPos.x;
            _launchEventData.data[argCount++] = tPos.y;
            _launchEventData.data[argCount++] = tPos.z;

            // Calculated Fire Power
            // Cast the shot right to the target distance, if locked, else use simple/heavy attack ranges
            if (range < 0)
            {
                // Without a target, the shot uses the full basic attack range at the height of the
                // launching weapon.
                if (target == null)
                {
                    _launchEventData.data[argCount++] = ((HeroWeaponParams_Ranged)_parameters).basicAttackMaxRange;
                    _launchEventData.data[argCount++] = alternate ? OtherWeaponGeometry.position.y : WeaponGeometry.position.y;
                }
                else
                {
                    // With a target, range is the straight-line distance from this transform to
                    // the target's ballistic point, and height is that point's y.
                    _launchEventData.data[argCount++] = Vector3.Distance(transform.position, target.GetBallisticPoint());
                    _launchEventData.data[argCount++] = target.GetBallisticPoint().y;
                }
            }
            else
            {
                // An explicit range uses this transform's height.
                _launchEventData.data[argCount++] = range;
                _launchEventData.data[argCount++] = transform.position.y;
            }

            // Projectile Start Position
            if (!alternate)
            {
                _launchEventData.data[argCount++] = WeaponGeometry.position.x;
                _launchEventData.data[argCount++] = WeaponGeometry.position.y;
                _launchEventData.data[argCount++] = WeaponGeometry.position.z;
            }
            else
            {
                _launchEventData.data[argCount++] = OtherWeaponGeometry.position.x;
                _launchEventData.data[argCount++] = OtherWeaponGeometry.position.y;
                _launchEventData.data[argCount++] = OtherWeaponGeometry.position.z;
            }

            // Send second projectile
            if (dual)
            {
                // Dual doubles the count, e.g. 1 becomes 2, and appends the other weapon's
                // position as the second start.
                _launchEventData.data[(int)LaunchCommand.ProjectileCount] = projectileCount * 2;
                _launchEventData.data[argCount++] = OtherWeaponGeometry.position.x;
                _launchEventData.data[argCount++] = OtherWeaponGeometry.position.y;
                _launchEventData.data[argCount++] = OtherWeaponGeometry.position.z;
            }
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _launchEventData);
        }
        
        public override void OnAnimatorEvent(string name)
        {
            base.OnAnimatorEvent(name);
            switch (name)
            {
                case WEAPON_DROP:  // For weapons with drop and pull at the end of the animation.
                {
                    // Slots are hidden only during a light or heavy attack of a thrown weapon
                    // while weapons may be unholstered; location picks which hand slots.
                    if (!(_attack || _heavyAttack) || !attackThrowWeapon || !_heroGeo.CanUnholsterWeapons) break;
                    switch (location)
                    {
                        case WeaponSlot.RightHandSlot:
                            _heroGeo.rightWeaponSlot?.gameObject.SetActive(false);
                            break;
                        case WeaponSlot.LeftHandSlot:
 	                        _heroGeo.leftWeaponSlot?.gameObject.SetActive(false);
                            break;
                        case WeaponSlot.BothHandSlots:
 	                        _heroGeo.leftWeaponSlot?.gameObject.SetActive(false);
 	                        _heroGeo.rightWeaponSlot?.gameObject.SetActive(false);
                            break;
                    }
                    break;
                }   
                case RELOAD:
                {
                    // RELOAD mirrors WEAPON_DROP, showing the slots again under the same
                    // conditions plus a present WeaponGeometry.
                    if (!(_attack || _heavyAttack) || !attackThrowWeapon || !WeaponGeometry || !_heroGeo.CanUnholsterWeapons) break;
                    switch (location)
                    {
                        case WeaponSlot.RightHandSlot:
                            _heroGeo.rightWeaponSlot?.gameObject.SetActive(true);
                            break;
                        case WeaponSlot.LeftHandSlot:
	                        _heroGeo.leftWeaponSlot?.gameObject.SetActive(true);
                            break;
                        case WeaponSlot.BothHandSlots:
	                        _heroGeo.leftWeaponSlot?.gameObject.SetActive(true);
	                        _heroGeo.rightWeaponSlot?.gameObject.SetActive(true);
                            break;
                    }
                    break;
                }
                case LAUNCH: 
                {
                    // LAUNCH fires from the main weapon and LAUNCH_ALT from the other one, both
                    // only during a light attack.
                    if (_attack) LaunchSimple(false, false);
                    break;
                }
                case LAUNCH_ALT:
                {
                    if (_attack) LaunchSimple(true, false);
                    break;
                }
                case LAUNCH_HEAVY:
                {
                    if (_heavyAttack)
                    {
                        LaunchSimple(false, true);
                        if (_inputFeedback && attackHitVibration != null)
                        {
                            _inputFeedback.PlayVibrationCurve(attackHitVibration.GetCurve(CurveType.Vibration));
                        }
                    }
                    break;
                }
                case LAUNCH_ROPE:
                {
                    // Rope launches need a level 1 rage attack and poison launches a level 2 one,
                    // so an event arriving during another level is ignored.
                    if (_rageAttack && _rageAttackLevel == HeroRageLevel.Level1)
                    {
                        LaunchRope();
                        if (_inputFeedback && rageAttackVibration != null)
                        {
                            _inputFeedback.PlayVibrationCurve(rageAttackVibration.GetCurve(CurveType.Vibration));
                        }
                        
                    }
                    break;
                }
	            case LAUNCH_SPECIAL:
					if (_rageAttack && _rageAttackLevel == HeroRageLevel.Level2)
		            {
			            LaunchPoison();
		            }
	                break;
                case RAGE_EVADE:
                {
                    // The local player gets high damage receiver priority for the evade window;
                    // RAGE_EVADE_END resets it.
                    if (_avatar.IsLocalPlayer)
                        _avatar.AvatarState.SetDamageReceiverPriority(DamagePriority.High);
                    break;
                }
                case RAGE_EVADE_END:
                {
 	                if (_avatar.IsLocalPlayer)
                        _avatar.AvatarState.ResetDamageReceiverPriority();
	                break;
                }
            }
        }
        
		#region Action Execution Implementation


		public override void StopAction(int actionId)
		{
			// Returns early for an action that is not playing, so the geometry and rage restores
			// run once and base.StopAction is skipped for an idle action.
			if (!IsActionPlaying(actionId)) return;
			switch ((WeaponAction)actionId)
            {
                case WeaponAction.Attack:
	                // Shows the thrown weapon again after a light attack, but only while weapons
	                // may be unholstered.
	                if (attackThrowWeapon && _heroGeo.CanUnholsterWeapons)
	                {
		                WeaponGeometry.gameObject.SetActive(true);
		                if (attackDualWielded)
		                {
			                OtherWeaponGeometry.gameObject.SetActive(true);
		                }
	                }
		            break;
                case WeaponAction.RageAttack_1:
                case WeaponAction.RageAttack_2:
	                if (_avatar.IsLocalPlayer)
	                {
		                // These decrements balance the increments made when the level 2 rage
		                // starts, so only the level 2 reset applies them.
		                if ((WeaponAction)actionId == WeaponAction.RageAttack_2)
		                {
			                _controller.MovementDisablingFlags--;
			                _controller.AvatarEventsDisablingFlags--;
			                _controller.EvadeDisablingFlags--;
		                }
		                // Rage levels 1 and 2 both reset damage priority and clear movement,
		                // rotation and evade roots on the local player.
		                _avatar.AvatarState.ResetDamageReceiverPriority();
		                MovementRoot     = false;
		                RotationRoot     = false;
		                EvadeRoot        = false;
	                }
	                // Rage weapon geometry is shown again on every instance, matching the hiding
	                // in LaunchRope and LaunchPoison.
	                if (specialAttackThrowWeapon)
	                {
		                WeaponGeometry.gameObject.SetActive(true);
		                if (specialAttackDualWielded)
		                {
			                OtherWeaponGeometry.gameObject.SetActive(true);
		                }
	                }
	                break;
            }

            base.StopAction(actionId);
		}

		/// <summary>
		/// The first wait lets the phase leave 0 after the attack starts; without it the second
		/// wait would pass at once and stop the attack before it plays.
		/// </summary>
		protected override IEnumerator _AttackRoutine()
		{
			// Wait for the delay to pass, before attack can be triggered again.
			yield return new WaitUntil(()=> _localAttackPhase != 0);
			// Wait until attack stance is over to disable attack.
			yield return new WaitUntil(()=> _localAttackPhase == 0);
			StopAction((int)WeaponAction.Attack);
		}

		protected override IEnumerator _HeavyAttackRoutine()
		{
			// Wait for the delay to pass, before attack can be triggered again.
			yield return new WaitUntil(()=> _localAttackPhase != 0);
			// Wait until attack stance is over to disable attack.
			yield return new WaitUntil(()=> _localAttackPhase == 0);
			StopAction((int)WeaponAction.HeavyAttack);
		}

		/// <summary>
		/// Level 1 ends after rageLevel1Duration seconds, level 2 after specialAttackTotalTime and
		/// level 3 after one frame; each ends with StopAction for its level.
		/// </summary>
		protected override IEnumerator _RageAttackRoutine(HeroRageLevel rageLevel)
		{
			switch (rageLevel)
			{
				case HeroRageLevel.Level1:
					yield return null; // Hack to prevent this animation getting cancelled by controller rage attack event.
					yield return new WaitForSeconds(rageLevel1Duration);
					StopAction((int)WeaponAction.RageAttack_1);
					break;
				case HeroRageLevel.Level2:
					if (_avatar.IsLocalPlayer)
					{
                        // The poison counter restarts, so the first shot of each level 2 rage uses
                        // the minimum range.
                        _poisonShotsCount = 0;
						// These counters are decremented in StopAction for RageAttack_2, which
						// this routine calls after the wait.
						_controller.MovementDisablingFlags++;
						_controller.AvatarEventsDisablingFlags++;
						_controller.EvadeDisablingFlags++;
						_commandIdEventData.commandId = (ushort)HeroWeaponEffect_Ranged.Events.SpecialAttackStart;
						_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
						yield return new WaitForSeconds(specialAttackTotalTime);
						_commandIdEventData.commandId = (ushort)HeroWeaponEffect_Ranged.Events.SpecialAttackEnd;
						_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
					}
					else
					{
						// Remote copies wait the same time without sending commands, so their
						// StopAction runs on the same schedule.
						yield return new WaitForSeconds(specialAttackTotalTime);
					}
					
					StopAction((int)WeaponAction.RageAttack_2);
					break;
				case HeroRageLevel.Level3:
					yield return null; // Hack to prevent this animation getting cancelled by controller rage attack event.
					StopAction((int)WeaponAction.RageAttack_3);
					break;
			}
		}
        #endregion
    }
}
