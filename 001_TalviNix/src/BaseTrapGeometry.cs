/*
 * Drives the trap animator for the actor and maps animation events back to behaviors: an event
 * named like the i-th entry of trapBehaviours activates the behaviors with id i.
 */
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Wrapper class to access the trap animator from the actor.
	/// </summary>
	public class BaseTrapGeometry : ActorGeometry
	{
		public Animator trapAnimator;

		public Lifebar lifebar;

		[Space]
		public string[] trapBehaviours;

		AnimatorEventReceiver _evRec;

		const string c_trigger = "Attack";
		const string c_prepare = "Prepared";
		const string c_expire = "Destroy";
		const string c_reset = "Reset";
		const string c_TakeDamage = "TakeDamage";

		protected override void Awake()
		{
			base.Awake();
			_evRec = trapAnimator.GetComponent<AnimatorEventReceiver>();
			_evRec.OnAnimatorEvent += _OnAnimEvent;
		}

		void _OnAnimEvent(string evName)
		{
			if (TargetObject == null)
				return;

			// Every matching entry fires, so a repeated name activates several ids.
			for (int i = 0; i < trapBehaviours.Length; i++)
			{
				if (trapBehaviours[i].Equals(evName))
				{
					(TargetObject as BaseTrapActor).ActivateBehavior(i);
				}
			}
		}

		public void SetHpRatio(float hpRatio)
		{
			if(lifebar)
				lifebar.UpdateLevel(hpRatio);
		}

		/// <summary>
		/// Clearing the opposite trigger before setting this one keeps a stale Reset or Attack from
		/// firing after the state changes; ResetTrap does the mirror image.
		/// </summary>
		public void TriggerTrap()
		{
			trapAnimator.ResetTrigger(c_reset);
			trapAnimator.SetTrigger(c_trigger);
		}

		public void Prepare(bool prepared)
		{
			trapAnimator.SetBool(c_prepare, prepared);
		}

		public void Expire()
		{
			trapAnimator.SetTrigger(c_expire);
		}

		public void ResetTrap()
		{
			trapAnimator.SetTrigger(c_reset);
			trapAnimator.ResetTrigger(c_trigger);
		}

		public override void OnDamageReceived()
		{
			base.OnDamageReceived();
			trapAnimator.SetTrigger(c_TakeDamage);
		}
	}
}
