/*
 * Specialises the melee effect for a weapon with three attack ids and backstab crits. StartAttack
 * is handled here, and every other command goes to the base handler. Before damage is applied on
 * the primary trigger, IsBackstab may raise the hit to a critical. The hammer capsule is reshaped
 * to reach further behind its centre. A "ResReq" callback is registered in Setup and unregistered
 * in OnDestroy.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace TalviNix
{
	public class HeroWeaponEffect_Scyte : HeroWeaponEffect_Melee
	{
		public override void Setup(AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup(owner, itemId, paramsKey);
			GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
			attackDamageTrigger.OnPreApplyDamageEvent += OnPreApplyDamageEvent;
		}

		private void _OnResyncReq(IEventData data)
		{
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (GameManagers.Events)
			{
				GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
			}
		}

		/// <summary>
		/// Unlike the base, StartAttack here does not run the initial hammer-style capsule test.
		/// </summary>
		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData eventData)
		{
			switch (eventData.commandId)
			{
				case ((ushort)Event.StartAttack):
				{
					AvatarItem.EffectParamsEventData paramsEventData = eventData as AvatarItem.EffectParamsEventData;
					if (paramsEventData == null)
					{
						return;
					}

					HeroWeaponParams_Scyte weaponParams = (_parameters as HeroWeaponParams_Scyte);

					attackDamageTrigger.enabled = true;
					attackRigidbody.gameObject.SetActive(true);

					// Ids 1 (heavy) and 2 (dodge) both count as heavy here, so both are
					// CriticalAttack and earn attackRageHeavy.
					var isHeavyAttack = paramsEventData.ids[0] >= 1;

					_attackType = paramsEventData.ids[0];
					var critRoll = Random.value < weaponParams.critChance;
					
					int damage;
					
					switch (paramsEventData.ids[0])
					{
						case 1: //heavy
							// The parameter is truncated before the multiplier is applied: 33.7
							// becomes 33, then 33 × 1.25 = 41.25 becomes 41.
							damage = (int)weaponParams.attackDamageHeavy;
							break;
						case 2: //dodge
							damage = weaponParams.damageHeavyDodgeAttack;
							break;
						default: //normal
							damage = (int)weaponParams.attackDamage;
							break;	
					}
					
					attackDamageTrigger.damageType = critRoll || isHeavyAttack ? DamageType.CriticalAttack : DamageType.PrimaryAttack;
					attackDamageTrigger.rageLevel = HeroRageLevel.None;
					
					attackDamageTrigger.damage =(int)(damage * _GetDamageMultiplierAbsolute());
					attackDamageTrigger.damageMultiplier = critRoll ? weaponParams.critDamage : 1.0f;
					attackDamageTrigger.rage = isHeavyAttack ? (int)weaponParams.attackRageHeavy : (int)weaponParams.attackRage;
					if (attackDamageTrigger.damageType == DamageType.PrimaryAttack || attackDamageTrigger.damageType == DamageType.CriticalAttack)
					{
						attackDamageTrigger.damageRate = attackDamageRate;
					}
					
					_attackEventData.type = attackDamageTrigger.damageType;
					_attackEventData.heavy = damage > 0;
					GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
					break;
				}

				default:
				{
					base.EffectCommandHandler(eventData);
					break;
				}
			}
		}

		/// <summary>
		/// attackDirection points from the defender to this weapon on the XZ plane. The boss uses
		/// its commonSenseForward transform rather than its root's forward. If the defender faces
		/// away from this weapon's forward by more than 90°, there is no backstab. Otherwise, an
		/// attacker straight behind gives an angle of 180°, which is a backstab whenever
		/// backstabSpreadArc is below that.
		/// </summary>
		private bool IsBackstab(DamageReceiver receiver)
		{
			Vector3 attackDirection = (-receiver.transform.root.position.WithY(0.0f) + this.transform.position.WithY(0.0f));
			Vector3 defenderForward;
			if (PlayerEntity.bossPlayer != null && receiver.OwnerId == PlayerEntity.bossPlayer.Id)
			{
				defenderForward = ((BossGeometry) PlayerEntity.bossPlayer.AvatarState.avatar.Geometry).commonSenseForward.forward;
			}
			else
			{
				defenderForward = receiver.transform.root.forward;
			}

			if (VectorMath.V3Dot(defenderForward, this.transform.forward) < 0)
			{
				return false;
			}

			var angle = Quaternion.Angle(Quaternion.LookRotation(attackDirection, Vector3.up), Quaternion.LookRotation(defenderForward, Vector3.up));
			return angle > (_parameters as HeroWeaponParams_Scyte).backstabSpreadArc;
		}

		/// <summary>
		/// Subscribed only on the primary trigger in Setup. A backstab forces CriticalAttack and
		/// critDamage whatever the crit roll at StartAttack gave.
		/// </summary>
		protected void OnPreApplyDamageEvent(DamageTrigger trigger, DamageReceiver receiver)
		{
			HeroWeaponParams_Melee weaponParameters = _parameters as HeroWeaponParams_Melee;
			bool backstab = IsBackstab(receiver);
			if (backstab)
			{
				trigger.damageType = DamageType.CriticalAttack;
				trigger.damageMultiplier = weaponParameters.critDamage;
			}
		}

		public override bool OnDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
		{
			return base.OnDamageEvent(damageTrigger, damageReceiver, damageDealt);
		}

		/// <summary>
		/// The capsule reaches one unit ahead of the centre whatever the span, and 1.5 spans behind
		/// it: a span of 1.5 runs from +1 to -2.25 along direction. The segment is drawn red for
		/// one second for debugging.
		/// </summary>
		protected override void _ExperimentalHit(DamageTrigger trigger, Vector3 posCenter, Vector3 direction, float span)
		{
			var dir = direction.normalized;
			var posStart = posCenter + dir;
			var posEnd = posCenter - dir * span * 1.5f;
			
			Debug.DrawLine(posStart, posEnd, Color.red, 1f);
			var hitCol = Physics.OverlapCapsuleNonAlloc(posStart, posEnd, sliceCapsuleRadius, _colOutArray, damageMask) - 1;

			for (int i = hitCol; i >= 0; i--)
			{
				var col = _colOutArray[i];
				if (col != null)
				{
					_currentHitCollider = col;
					trigger.OnTriggerEnter(col);
				}
			}
		}
	}
}
