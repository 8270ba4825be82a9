/*
 * Writes the owner's hit point ratio and, for minion owners, a dead flag into AI properties each
 * time the sensor evaluates.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIActorStateSensor : AISensor 
	{
		public AIFloatProperty	hpPercentage;
		public AIBoolProperty	isDead;

		private Actor			_actor;
		private BaseMinion		_minion;

		public override void Initialize ()
		{
			base.Initialize ();
			// With no owner the actor stays null and Evaluate skips hpPercentage.
			if (Agent.Owner)
			{
				_actor = Agent.Owner.GetComponent<Actor> ();
				// The as cast leaves _minion null for actors that are not minions, so isDead is
				// then never written.
				_minion = _actor as BaseMinion;
			}
		}

		public override void Evaluate ()
		{
			base.Evaluate ();
			if (hpPercentage && _actor)
			{
				hpPercentage.Value = _actor.HitPoints / _actor.MaxHitPoints;
			}
			if (_minion && isDead)
			{
				isDead.Value = _minion.State == Actor.States.Dead;
			}
		}
	}
}
