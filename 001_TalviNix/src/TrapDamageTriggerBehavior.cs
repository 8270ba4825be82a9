/*
 * Trap behavior that enables a damage trigger briefly on activation, then ends itself once
 * duration has passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	[RequireComponent(typeof(DamageTrigger))]
	public class TrapDamageTriggerBehavior : BaseTrapBehavior
	{
		[Header("References")]
		public DamageTrigger damageTrigger;

		public bool useOwner;

		[Header("Parameters")]
		public float activeDamageDuration = 0.1f;
		public int teamId = 1;

		public override void Setup(BaseTrapActor trapActor)
		{
			base.Setup(trapActor);
			damageTrigger.TeamId = teamId;
			damageTrigger.Owner = trapActor.Id;
			// With useOwner, the trigger also gets the owner entity as an AvatarState, which the
			// as-cast leaves null if it is another type.
			if(useOwner)
				damageTrigger.OwnerAvatarState = Entity.FindEntityObject<Entity>(_trapActor.ownerId) as AvatarState;
		}

		public override void Stop()
		{
			base.Stop();
			damageTrigger.gameObject.SetActive(false);
		}

		public override void Activate()
		{
			base.Activate();
			StartCoroutine(_DamageRoutine());
		}

		/// <summary>
		/// Example: duration 1 and activeDamageDuration 0.1 keep the trigger on for 0.1 seconds,
		/// wait 0.9 more, then lower the trap's ActiveRoutines.
		/// </summary>
		IEnumerator _DamageRoutine()
		{
			damageTrigger.gameObject.SetActive(true);
			yield return new WaitForSeconds(activeDamageDuration);
			Stop();
			yield return new WaitForSeconds(duration - activeDamageDuration);
			_EndBehavior();
		}
	}
}
