/*
 * Adapts the generic modifier stack to an owner that is an Actor. Setting OwnerEntity caches the
 * owner as an Actor and also as the fleeing and attacking interfaces. GetResource and AddResource
 * then send each modifiable parameter to whichever of those casts succeeded. Parameters whose
 * interface the owner lacks read as 1 and ignore writes, while HitPoints always goes straight to
 * the Actor. Damage is either handed to a subscribed callback or subtracted from the actor's hit
 * points, and the actor is marked Dead once they reach zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class ActorModifierStack : ModifierStack
	{

		public override Entity OwnerEntity {
			get => base.OwnerEntity;
			// The three casts are redone on every owner change; any cast that fails leaves its
			// field null, and the HitPoints cases require the owner to be an Actor.
			set {
				base.OwnerEntity = value;
				_actor = OwnerEntity as Actor;
				_fleeingActor = _actor as IFeeingActor;
				_attackingActor = _actor as IAttackingActor;
			}
		}

		/// <summary>
		/// A missing interface reports a neutral 1 for its multipliers and root flags, and any
		/// parameter not listed reports 0.
		/// </summary>
		public override float GetResource(ModifierStack.ModifiableParameters modifiableParameters) {
			switch (modifiableParameters) {
				case ModifiableParameters.MovementRoots:
					return _fleeingActor != null ? _fleeingActor.MovementRootFlags : 1f;

				case ModifiableParameters.MovementSpeedMultiplier:
					return _fleeingActor != null ? _fleeingActor.MovementSpeedMultiplier : 1f;

				case ModifiableParameters.AttackSpeedMultiplier:
					return _attackingActor != null ? _attackingActor.AttackSpeedMultiplier : 1f;

				case ModifiableParameters.DamageMultiplier:
					return _attackingActor != null ? _attackingActor.AttackDamageMultiplier : 1f;

				case ModifiableParameters.HitPoints:
					return _actor.HitPoints;

				default:
					return 0f;
			}
		}

		/// <summary>
		/// Returns the amount applied. The multiplier cases add the delta and return it unchanged
		/// even when no interface received it, and MovementRoots overwrites the flags with the
		/// truncated value instead of adding to them.
		/// </summary>
		public override float AddResource(ModifierStack.ModifiableParameters modifiableParameters, float value) {
			switch (modifiableParameters) {
				case ModifiableParameters.AttackSpeedMultiplier:
					if (_attackingActor != null)
						_attackingActor.AttackSpeedMultiplier = _attackingActor.AttackSpeedMultiplier + value;
					return value;

				case ModifiableParameters.DamageMultiplier:
					if (_attackingActor != null)
						_attackingActor.AttackDamageMultiplier = _attackingActor.AttackDamageMultiplier + value;
					return value;

				case ModifiableParameters.MovementSpeedMultiplier:
					if (_fleeingActor != null)
						_fleeingActor.MovementSpeedMultiplier = _fleeingActor.MovementSpeedMultiplier + value;
					return value;

				case ModifiableParameters.MovementRoots:
					if (_fleeingActor != null)
						_fleeingActor.MovementRootFlags = (int) value;
					return value;

				case ModifiableParameters.HitPoints:
					float prevHitpoints = _actor.HitPoints;
					// If current hit points exceed the max, the max is raised first so the clamp
					// below does not cut them down.
					if (_actor.MaxHitPoints < prevHitpoints)
					{
						_actor.MaxHitPoints = prevHitpoints;
					}
					// For example, 80 of 100 hit points with +50 clamps to 100, and the method
					// returns 20, the change actually applied.
					_actor.HitPoints = Mathf.Clamp(_actor.HitPoints + value, 0f, _actor.MaxHitPoints);
					return _actor.HitPoints - prevHitpoints;

				default:
					return value;
			}
		}

		public override bool Incapacitate(float time, Vector3 direction, List<EntityId> issuingIds = null) {
			//Specify incapacitation behaviour (if different from Roots. e.g. run in the opposite direction.
			return false;
		}

		/// <summary>
		/// A subscribed callback takes over completely, including the return value, so the actor's
		/// own hit points are left untouched.
		/// </summary>
		public override float ReceiveDamage(EntityId attacker, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None) {
			if (OnDamageReceivedCallback != null)
			{
				return OnDamageReceivedCallback(attacker, value, type, rageLevel);
			}

			// An actor at 0 or below takes no damage and gets no geometry notification, but the
			// full value is still returned.
			if (_actor.HitPoints > 0f)
			{
				_actor.GeometryDamageReceived(attacker);

				_actor.HitPoints -= value;
				if (_actor.HitPoints <= 0f)
				{
					// Hit points can go negative here, and any result at or below 0 switches the
					// state to Dead.
					_actor.State = Actor.States.Dead;
				}
			}

			return value;
		}


		/// <summary>
		/// Returns null when the owner is not a TargetableActor.
		/// </summary>
		public TargetableActor GetActor()
		{
			return _actor as TargetableActor;
		}


		#region Private

		private Actor _actor;
		private IFeeingActor _fleeingActor;
		private IAttackingActor _attackingActor;

		/// <summary>
		/// While anything is subscribed, ReceiveDamage defers entirely to this callback.
		/// </summary>
		public event DamageReceiver.OnDamageReceived OnDamageReceivedCallback;

		#endregion
	}
}
