/*
 * Handles bow effect commands: the plain launch command and every unknown command go to the ranged
 * base handler, and the charged launch is built here. For a charged shot it reads a direction, a
 * start point and a charge fraction from the event data. It blends speed, damage, rage, range and
 * arc height between the light and heavy values. It then fills a pooled projectile's damage
 * trigger, plays the projectile along a ballistic arc and raises an "AttackAttempt" event.
 */
using UnityEngine;

namespace TalviNix
{
	public class HeroWeaponEffect_Bow : HeroWeaponEffect_Ranged
	{
		/// <summary>
		/// A switch cannot hold two equal case labels, so this id must differ from
		/// Events.LaunchProjectile.
		/// </summary>
		public const ushort c_weaponAttackLaunchCharged = 12;
		
		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData eventData)
		{
			switch (eventData.commandId)
			{
				case (int)Events.LaunchProjectile:
					AvatarItem.EffectParamsEventData paramsEventData = (AvatarItem.EffectParamsEventData)eventData; // All launch commands share the same data structure.
					base.EffectCommandHandler(eventData);
					break;
				case c_weaponAttackLaunchCharged:
					LaunchProjectile(eventData as AvatarItem.EffectParamsEventData);
					break;
				default:
					base.EffectCommandHandler(eventData);
					break;

			}
		}

		void LaunchProjectile(AvatarItem.EffectParamsEventData launchData)
		{
			int argCount = 0;
			// The payload is read in order: data[0..2] are the direction, data[3..5] the start
			// position and data[6] the charge fraction.
			Vector3 direction = new Vector3(launchData.data[argCount++], launchData.data[argCount++], launchData.data[argCount++]);
			Vector3 sPosition = new Vector3(launchData.data[argCount++], launchData.data[argCount++], launchData.data[argCount++]);
			var    parameters = _parameters as HeroWeaponParams_Ranged;

			//Projectile
			Vector3[]          nodes = null;
			Projectile         p;
			float              speed = 0f;
			int                damage = 0;
			int                rage = 0;
			float              fireData = launchData.data[argCount++];
			int fireAnim = (int)parameters.basicAttack;
			int fireFx = (int)parameters.basicAttackHit;
			// fireData is the blend factor, and Mathf.Lerp clamps it to 0..1. At 0 the light
			// values are used, at 1 the heavy ones, and 0.5 gives halfway, e.g. damage 10 and
			// heavy 30 give 20.
			speed      = Mathf.Lerp(parameters.primaryAttackProjectileSpeed, parameters.heavyAttackProjectileSpeed, fireData);
			damage     = (int)Mathf.Lerp(parameters.attackDamage, parameters.attackDamageHeavy, fireData);
			rage       = (int)Mathf.Lerp(parameters.attackRage, parameters.attackRageHeavy, fireData);
			var isCrit = Random.value < parameters.critChance;
			p = primaryProjectilePool.Get<Projectile>();

			p.DamageTrigger.damage              = (int)(damage * _GetDamageMultiplierAbsolute());
			p.DamageTrigger.TeamId              = _ownerState.player.character.RoomPlayer.TeamId;
			// A critical hit keeps the base damage and sets the multiplier to critDamage;
			// otherwise the multiplier is 1.
			p.DamageTrigger.damageMultiplier    = isCrit ? parameters.critDamage : 1f;
			p.DamageTrigger.OwnerAvatarState    = _ownerState;
			p.DamageTrigger.rage                = rage;
			p.DamageTrigger.rageLevel           = HeroRageLevel.None;
			p.DamageTrigger.damageType          = isCrit ? DamageType.CriticalAttack : DamageType.PrimaryAttack;

			CollisionData collisionData = new CollisionData()
			{
				damageType = p.DamageTrigger.damageType,
				hitFx      = fireFx,
				direction = direction
			};

			p.DamageTrigger.customData      = collisionData;
			p.DamageTrigger.DamageEvent     += OnDamageEvent;
			if (p.ModTrigger)
				p.ModTrigger.enabled = false;

			// Target position,  height increase are computed.
			p.stopOnFirstHit = true;
			// nodes[0] is the start point; GetBallisticArc writes nodes[1] and the x component of
			// nodes[2] through its out parameters.
			nodes = new Vector3[3];
			nodes[0] = sPosition;
			
			float range = Mathf.Lerp(parameters.basicAttackMinRange, parameters.basicAttackMaxRange, fireData);
			// Arc height is measured from the start y: 1 unit above at fraction 0,
			// basicAttackArchHeight above at fraction 1.
			float height = sPosition.y + Mathf.Lerp(1, parameters.basicAttackArchHeight, fireData);
			MotionMath.GetBallisticArc(sPosition, speed, sPosition + direction * range, height, out nodes[1], out nodes[2].x);

			p.Play(_ownerState.player, nodes, HitCallback, fireAnim, fireFx, null);
			
			_attackEventData.type = isCrit ? DamageType.CriticalAttack : DamageType.PrimaryAttack;
			// Charged shots are always reported to listeners as heavy.
			_attackEventData.heavy = true;
			GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
		}
	}
}
