/*
 * Reports how far a target object is from the boss weapon's primary and secondary damage, measured
 * by the weapon effect against the cursor position. Initialize keeps the first avatar item effect
 * whose type derives from BossWeaponEffect. Evaluate does nothing until that effect, the avatar
 * state and the input property exist.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIBossDamageSensor : AISensor
	{
		[Header("Input Properties")]
		public AIObjectProperty TargetObject; 

		[Header("Output Properties")]
		public AIFloatProperty DistanceToPrimaryDamage;
		public AIFloatProperty DistanceToSecondaryDamage;

		private BossAvatarState _avatarState;
		private BossController _controller;
		private BossWeaponEffect _weaponEffect;
		private BossCursor _cursor;
		private Vector3 _targetPos;
		private Vector3 _delta = new Vector3();

		public override void Initialize()
		{
			base.Initialize();

			if (Agent.Owner)
			{
				_controller = Agent.Owner.GetComponent<BossController>();
				_avatarState = _controller.AvatarState as BossAvatarState;
				_cursor = _controller.Cursor;

				if (_avatarState)
				{
					// find damage effect
					foreach (var avatarItemEffect in _avatarState.ItemEffects.Values)
					{
						// IsSubclassOf rejects a type that is exactly BossWeaponEffect, so only
						// derived types match. The first match in dictionary enumeration order is
						// kept.
						if (avatarItemEffect.GetType().IsSubclassOf(typeof(BossWeaponEffect)))
						{
							_weaponEffect = avatarItemEffect as BossWeaponEffect;
							break;
						}
					}
				}
		    }
		}

		public override void Evaluate()
		{
			base.Evaluate();

			if (Agent == null 
				|| _avatarState == null
				|| _weaponEffect == null
				|| TargetObject == null)
			{
				return;
			}

			if (TargetObject.Value)
			{
				Vector3 targetPos = TargetObject.Value.transform.position;
				DistanceToPrimaryDamage.Value = _weaponEffect.GetDistanceToDamage(
					targetPos,
					_cursor.GetPosition(),
					DamageType.PrimaryAttack
				);
				DistanceToSecondaryDamage.Value = _weaponEffect.GetDistanceToDamage(
					targetPos,
					_cursor.GetPosition(),
					DamageType.SecondaryAttack);
			}
			else
			{
				// With no target object both distances become float.MaxValue, so they read as
				// beyond any finite range.
				DistanceToPrimaryDamage.Value = float.MaxValue;
				DistanceToSecondaryDamage.Value = float.MaxValue;
			}
		}
	}
}
