/*
 * A shield modifier that absorbs damage from an armor pool and extends shield status to nearby
 * teammates. Setup fills the armor and hooks the owner's damage receiver. It also starts two
 * coroutines that each test one hero or one target per frame against the current radius. Raw hits
 * drain armor and shrink the collider, and each change above zero is sent to the effect as a
 * command. A breaking hit only sets a flag that OnDamageReceived acts on. OnDestroy detaches this
 * shield from every hero and target receiver.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TalviNix
{
	public class HeroModifier_Shield : Modifier
	{
		#region Members

		[Header("References")] public SphereCollider sphere;

		public DamageReceiver dmgReceiver;

		protected ModifierShieldParameters _shieldParams;

		private float _remainingArmor;

		public float RemainingArmor
		{
			get => _remainingArmor;
			set
			{
				// Armor never goes negative. Reaching exactly 0 removes the modifier instead of
				// resizing it.
				_remainingArmor = Mathf.Max(value, 0f);

				if (_remainingArmor == 0f)
				{
					BreakShield();
				}
				else
				{
					// Radius scales from minRadiusRatio up to full. Radius 5, ratio 0.3 and 500 of
					// 1000 armor give 5 × (0.3 + 0.35) = 3.25, squared to 10.5625 for the distance
					// checks.
					_currentRadius = _shieldParams.radius * (_shieldParams.minRadiusRatio +
					                                         ((_remainingArmor / _shieldParams.totalArmor) *
					                                          (1 - _shieldParams.minRadiusRatio)));

					_currentSqRadius = _currentRadius * _currentRadius;

					sphere.radius = _currentRadius;

					_armorCommandData.modifierCommandId = (ushort) Commands.ArmorPercentageUpdate;
					// The cast drops the fraction, so 499.7 armor is sent as 499.
					_armorCommandData.damage = (ushort) _remainingArmor;
					SendToEffect(_armorCommandData);
				}
			}
		}

		private bool _megaDamageProtectionActive;

		private bool _MegaDamageProtection
		{
			get => _megaDamageProtectionActive;
			set
			{
				// Only a real change touches the avatar state's counter, so repeated sets cannot
				// count this shield twice.
				if (_megaDamageProtectionActive == value) return;

				_megaDamageProtectionActive = value;
				_hAS.megaDamageProtections += value ? 1 : -1;
			}
		}

		protected HeroAvatarState _hAS;

		private HeroModifierStack _heroModifierStack;

		private Coroutine _distCheck, _distCheckMinions;

		#region Commands

		/// <summary>
		/// These values are sent as ushort command ids and decoded by the effect's switch, so both
		/// sides depend on this order.
		/// </summary>
		public enum Commands
		{
			BreakShield,
			ArmorPercentageUpdate
		}

		#endregion

		#endregion

		#region Methods

		protected override void Awake()
		{
			base.Awake();

			if (sphere)
			{
				sphere.gameObject.SetActive(false);
			}
		}

		public override void Setup(int id, ModifierStack modifierStack)
		{
			base.Setup(id, modifierStack);

			sphere.gameObject.SetActive(true);

			_shieldParams = _parameters as ModifierShieldParameters;

			sphere.radius = _shieldParams.radius;

			// The setter reads _shieldParams, which is assigned just above. At full armor it
			// yields the full radius and sends the first armor update to the effect.
			RemainingArmor = _shieldParams.totalArmor;

			// schedule check for close heroes and active shields
			_distCheck = StartCoroutine(DistanceCheckRoutine());
			_distCheckMinions = StartCoroutine(DistanceCheckRoutineMinions());

			// register yourself as a receiver for damage
			if (dmgReceiver)
			{
				// Raw hits go to the premitigation handler, which drains armor. The other handler
				// applies a pending break.
				dmgReceiver.OnDamageReceivedCallback += OnDamageReceived;
				dmgReceiver.OnDamagePremitigationCallback += OnDamageReceivedPremitigation;

				_heroModifierStack = _modifierStack as HeroModifierStack;
				_hAS = _heroModifierStack.GetAvatarState();

				dmgReceiver.TeamId = _hAS.player.character.RoomPlayer.TeamId;
				dmgReceiver.OwnerId = _hAS.Id;
			}

			// OnDestroy skips all teardown until this flag is set.
			_hasSetup = true;

			_shieldableCollection = GameManagers.Targeting.GetTargetCollection(shieldableAffiliation);

			_MegaDamageProtection = true;
		}

		public float GetRange() => _currentRadius;
		public float GetRangeSquared() => _currentSqRadius;

		float _currentSqRadius = 10f;
		float _currentRadius = 3f;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (!_hasSetup) return;

			if (_distCheck != null)
			{
				StopCoroutine(_distCheck);
			}

			if (_distCheckMinions != null)
			{
				StopCoroutine(_distCheckMinions);
			}

			RemoveThisFromAllColliders();

			// The rage end event is sent only while the event manager exists.
			if (GameManagers.Events != null)
			{
				GameManagers.Events.Trigger(
				                            "RageAbilityEnd",
				                            Events.HeroRageEventData.Create(_hAS.player.character.RoomPlayer, HeroRageLevel.Level1)
				                           );
			}
			
			_MegaDamageProtection = false; 
		}

		private bool _hasSetup = false;

		/// <summary>
		/// Flags choosing which target collection the minion scan reads.
		/// </summary>
		[Header("Parameters")]
		[Utils.EnumFlags]
		public TargetAffiliation shieldableAffiliation = TargetAffiliation.HeroArmy;

		/// <summary>
		/// Cycles through all hero players, one per frame. Only heroes on the receiver's team
		/// count: inside the squared radius they gain this shield, outside it they lose it. The
		/// owner is included but gets no teamwork callback.
		/// </summary>
		private IEnumerator DistanceCheckRoutine()
		{
			int i = 0;
			while (true)
			{
				// Wrapping to 0 does not yield, so index 0 is checked in the same frame. An empty
				// list yields once per frame so the loop cannot spin.
				if (i >= PlayerEntity.allHeroPlayers.Count)
				{
					i = 0;
					if (PlayerEntity.allHeroPlayers.Count == 0)
					{
						yield return null;
					}
				}
				else
				{
					var sqrMag = VectorMath.V3DeltaSqrMagnitude(transform.position, PlayerEntity.allHeroPlayers[i].transform.position);

					if (PlayerEntity.allHeroPlayers[i].character.RoomPlayer.TeamId == dmgReceiver.TeamId)
					{
						if (sqrMag < _currentSqRadius)
						{
							WithinDistance((PlayerEntity.allHeroPlayers[i] as HeroPlayer).avatarState);
						}
						else
						{
							NotWithinDistance((PlayerEntity.allHeroPlayers[i] as HeroPlayer).avatarState);
						}
					}

					++i;
					yield return null;
				}
			}
		}

		private TargetManager.AttackTargetsCollection _shieldableCollection;

		/// <summary>
		/// Runs the same scan over the target collection. The index advances before each read, so
		/// with three entries the order is 1, 2, 0, 1. If the collection has shrunk below the
		/// index, it resets to 0 and reads stay in range.
		/// </summary>
		private IEnumerator DistanceCheckRoutineMinions()
		{
			var i = 0;
			while (true)
			{
				yield return null; // skip frame
				if (_shieldableCollection.Count == 0)
				{
					i = 0;
				}
				else
				{
					if (i < _shieldableCollection.Count - 1)
					{
						++i;
					}
					else
					{
						i = 0;
					}

					var f = _shieldableCollection[i];
					if (f.GetTeamId() == dmgReceiver.TeamId)
					{
						if (VectorMath.V3DeltaSqrMagnitude(transform.position, f.transform.position) < _currentSqRadius)
						{
							WithinDistance(f.GetShieldable());
						}
						else
						{
							NotWithinDistance(f.GetShieldable());
						}
					}
				}
			}
		}

		/**
		 * When IShieldable is close, check if its already shielded, if it's not shielded, shield it!
		 * 
		 * Also, if damage receiver was already shielded, ignore
		 */
		private void WithinDistance(IShieldable shieldable)
		{
			if (shieldable is null) return;

			if (!shieldable.ShieldedBy(this))
			{
                // Each damage receiver of the target gets both this holder and the teamwork
                // callback, so the two are always added and removed together.
                shieldable.ToEachDamageReceiver(dr =>
                {
                    dr.AddShieldHolder(this);
                    dr.OnDamagePremitigationCallback += OnOtherMinionPremitigationDamage;
                });
            }
        }

		/**
		 * When IShieldable is far, check if its already shielded, if it's shielded, unshield it!
		 */
		private void NotWithinDistance(IShieldable shieldable)
		{
			if (shieldable is null) return;

			if (shieldable.ShieldedBy(this))
			{
                shieldable.ToEachDamageReceiver(dr =>
                {
                    dr.RemoveShieldHolder(this);
                    dr.OnDamagePremitigationCallback -= OnOtherMinionPremitigationDamage;
                });
            }
        }

		private void NotWithinDistance(HeroAvatarState hero)
		{
			if (hero)
			{
				for (var i = 0; i < hero.PlayerCollision.DmgReceivers.Count; i++)
				{
					if (hero.PlayerCollision.DmgReceivers[i].ShieldHolders.Contains(this))
					{
						hero.PlayerCollision.DmgReceivers[i].RemoveShieldHolder(this);

						// The owner's own receivers skip the teamwork callback, matching the add
						// path.
						if (hero.Id != _modifierStack.Id)
						{
							hero.PlayerCollision.DmgReceivers[i].OnDamagePremitigationCallback -=
							OnOtherPlayerPremitigationDamage;
						}
					}
				}
			}
		}

		private void WithinDistance(HeroAvatarState hero)
		{
			// Adding skips dead heroes, but removal ignores state, so a hero already shielded
			// keeps the shield until it leaves the radius or the shield ends.
			if (hero && hero.CurrentState != AvatarState.State.Dead)
			{
				for (var i = 0; i < hero.PlayerCollision.DmgReceivers.Count; i++)
				{
					if (!hero.PlayerCollision.DmgReceivers[i].ShieldHolders.Contains(this))
					{
						hero.PlayerCollision.DmgReceivers[i].AddShieldHolder(this);

						if (hero.Id != _modifierStack.Id)
						{
							hero.PlayerCollision.DmgReceivers[i].OnDamagePremitigationCallback +=
							OnOtherPlayerPremitigationDamage;
						}
					}
				}
			}
		}


		/// <summary>
		/// Unshields everyone regardless of distance, so no receiver keeps a holder or callback
		/// pointing at this component.
		/// </summary>
		private void RemoveThisFromAllColliders()
		{
			for (var i = 0; i < PlayerEntity.allHeroPlayers.Count; i++)
			{
				NotWithinDistance((PlayerEntity.allHeroPlayers[i] as HeroPlayer).avatarState);
			}

            for (var i = 0; i < _shieldableCollection.Count; i++)
			{
				NotWithinDistance(_shieldableCollection[i].GetShieldable());
			}
		}

		private bool _isSuccess = false;
		private Modifier.DamageModifierCommandData _armorCommandData = new Modifier.DamageModifierCommandData();

		private void OnDamageReceivedPremitigation(EntityId attackerId, EntityId receiverId, float damage,
		                                           DamageType type, bool breakShield)
		{
			if (damage == 0f) return;

			// A breaking hit only flags the shield. Non-rage breaking hits within
			// indestructableTime of the start are ignored: with 0.4, a hit at 0.3 s is dropped and
			// one at 0.5 s breaks.
			if (breakShield)
			{
				if (type != DamageType.RageAttack)
				{
					if (Time.time - _startTime < _shieldParams.indestructableTime)
					{
						return;
					}
				}

				_shieldBroken = true;
				// Returning here also skips the success event for breaking hits.
				return;
			}
			else
			{
				// This can reach 0 and remove the modifier through the setter.
				RemainingArmor -= damage;
			}

			if (attackerId != EntityId.Invalid && PlayerEntity.GetPlayerEntity(attackerId) != null)
			{
				// RageAbilitySuccess fires at most once per shield, and only for hits from a
				// player entity.
				if (!_isSuccess)
				{
					GameManagers.Events.Trigger(
					                            "RageAbilitySuccess",
					                            Events.HeroRageEventData.Create(
					                                                            _hAS.player.character.RoomPlayer,
					                                                            HeroRageLevel.Level1
					                                                           )
					                           );
					_isSuccess = true;
				}
			}
		}

		void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireSphere(transform.position, GetRange());
		}

		private bool _shieldBroken = false;

		public void OnOtherPlayerPremitigationDamage(EntityId attackerId, EntityId receiverId, float damage,
		                                             DamageType type, bool breakShield)
		{
			if (!_TeamworkCheck(attackerId, receiverId, damage, breakShield))
			{
				return;
			}

			if ((attackerId == EntityId.Invalid) || (receiverId == EntityId.Invalid)) return;

			// Hits on the shield owner are not teamwork, and the attacker must be a player entity.
			if (receiverId == _modifierStack.Id)
			{
				return;
			}
			if (Entity.FindEntityObject<PlayerEntity>(attackerId) == null) return;

			GameManagers.Events.Trigger(
			                            "TeamworkSuccess",
			                            Events.ComboSuccessData.Create(
			                                                           _hAS.player.character.RoomPlayer,
			                                                           TeamPowerAsset.TeamPowerType.Shield.ToString()
			                                                          )
			                           );

			_isTeamwork = true;
		}

		private bool _isTeamwork = false;

		public void OnOtherMinionPremitigationDamage(EntityId attackerId, EntityId receiverId, float damage,
		                                             DamageType type, bool breakShield)
		{
			if (!_TeamworkCheck(attackerId, receiverId, damage, breakShield))
			{
				return;
			}

			Actor minionEntity = Entity.FindEntityObject<Actor>(receiverId);

			if (minionEntity == null)
			{
				return;
			}
			
			//get "owner" of shield
			EntityId ownerId = minionEntity.ownerId;

			if ((attackerId == EntityId.Invalid) || (ownerId == EntityId.Invalid)) return;
			
			// For targets, the owner of the hit actor decides: actors owned by the shield owner
			// are skipped.
			if (ownerId == _modifierStack.Id)
			{
				return;
			}

			GameManagers.Events.Trigger(
			                            "TeamworkSuccess",
			                            Events.ComboSuccessData.Create(
			                                                           _hAS.player.character.RoomPlayer,
			                                                           TeamPowerAsset.TeamPowerType.Shield.ToString()
			                                                          )
			                           );

			_isTeamwork = true;
		}

		/// <summary>
		/// Teamwork is credited at most once, only while this shield's own receiver is shielded,
		/// and only for non-zero, non-breaking hits.
		/// </summary>
		private bool _TeamworkCheck(EntityId attackerId, EntityId receiverId, float damage, bool breakShield) =>
			!_isTeamwork && dmgReceiver.IsShielded && damage != 0 && !breakShield;

		private float OnDamageReceived(EntityId attackerId, float value, DamageType type, HeroRageLevel rageLevel)
		{
			// A pending break absorbs this hit fully: the effect is told to show the break, the
			// modifier is removed and 0 is returned. Otherwise the value passes through unchanged.
			if (_shieldBroken)
			{
				var data = new Modifier.CommandEventData();
				data.modifierCommandId = (ushort) Commands.BreakShield;
				SendToEffect(data);

				BreakShield();
				return 0f;
			}

			return value;
		}

		private void BreakShield()
		{
			(_heroModifierStack.GetHeroWeaponEffect() as HeroWeaponEffect_Melee)
				.ShieldBreakCommand();
			// The weapon effect is notified first, then this modifier is removed from its stack by
			// _id.
			_modifierStack.RemoveModifier(_id);
		}

		#endregion
	}
}
