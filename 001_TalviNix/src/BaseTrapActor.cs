/*
 * Runs a trap: tagged colliders entering the trigger relay start a countdown, and when it ends the
 * trap fires and the geometry's animation events activate behaviors by id. Each behavior lowers
 * ActiveRoutines when done; at zero the trap rearms or, with no reactivations left, dies. Damage
 * lowers hit points and updates the lifebar. At zero, if damage may trigger the trap, it fires at
 * once when no countdown runs and stops its behaviors; the actor is then destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Base trap that triggers necessary behaviors and some local effects
	/// Specific trap logic is done BaseTrapBehaviors
	/// </summary>
	public class BaseTrapActor : TargetableActor
	{
		public int teamId = 1;

		[Header("Destructable")]
		public DamageReceiver receiver;

		public float startingHp;
		public bool damageTriggersTrap;

		[Header("Trigerring")]
		public TriggerRelay triggerRelay;
		public LayerMask triggerMask;
		public string collidingTag = "BossArmy";
		public float triggerDelay = 1f;
		public float colliderCheckRate = 0.3f;
		public int reactivationsCount = 10;
		public float destroyActorTime = 2f;

		[Header("Behaviors")]
		public BehaviorHolder[] behaviors;

		BaseTrapGeometry _trapGeo;

		/// <summary>
		/// TriggerTrap sets the backing field to one per behavior holder, and each finishing
		/// behavior decrements through this setter, so only the last one reaches the zero branch.
		/// </summary>
		public int ActiveRoutines
		{
			get => _activeRoutines;
			set
			{
				_activeRoutines = value;
				if (_activeRoutines == 0)
				{
					// _reactivationsLeft starts at reactivationsCount and drops after each
					// countdown trigger, so with 10 the trap dies when the tenth trigger's
					// behaviors have all ended.
					if(_reactivationsLeft <= 0)
					{
						State = States.Dead;
						DestroyActor(destroyActorTime);
						return;
					}

					_triggered = false;
					_trapGeo.ResetTrap();
					// Rearming restarts the countdown only if at least one tracked collider remains
					// and no countdown runs.
					if (_colliders.Count > 0 && !_triggerRoutineRunning)
					{
						if (_triggeringRoutine != null)
						{
							StopCoroutine(_triggeringRoutine);
						}

						_triggeringRoutine = StartCoroutine(_TriggeringRoutine());
					}
				}
			}
		}

		int _activeRoutines;
		float _triggerTimeLeft;
		
		bool _triggered;
		bool _triggerOverride;
		bool _triggerRoutineRunning;

		HashSet<Collider> _colliders;
		Coroutine _triggeringRoutine;

		int _reactivationsLeft;

		#region Actor

		public override void OnStartMaster()
		{
			base.OnStartMaster();
			for (int i = behaviors.Length - 1; i >= 0; i--)
				behaviors[i].trapBehavior.Setup(this);

			if (triggerRelay)
			{
				triggerRelay.OnTriggerEnterCallback += _OnTriggerEnter;
				triggerRelay.OnTriggerExitCallback += _OnTriggerExit;
			}

			if (receiver)
			{
				receiver.TeamId = teamId;
				receiver.OwnerId = ownerId;
				receiver.OnDamageReceivedCallback += _OnDamageReceived;
			}

			(ModifierStack as ActorModifierStack).OnDamageReceivedCallback += _OnDamageReceived;

			HitPoints = startingHp;
			_colliders = new HashSet<Collider>();
			_reactivationsLeft = reactivationsCount;
		}

		/// <summary>
		/// Shared by the damage receiver and the modifier stack; once hit points are below zero,
		/// further hits are ignored and report zero damage.
		/// </summary>
		float _OnDamageReceived(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel)
		{
			if (HitPoints < 0)
				return 0;

			HitPoints -= damage;
			_trapGeo.OnDamageReceived();

			// Example: startingHp 100 after a 30-point hit gives a ratio of 0.7.
			_trapGeo.SetHpRatio(HitPoints / startingHp);

			if (HitPoints <= 0)
			{
				// The trap fires only if no countdown is running and damage may trigger it; the
				// override flag stops a countdown from cancelling on an empty collider set.
				if(!_triggerRoutineRunning && damageTriggersTrap)
				{
					_triggerOverride = true;
					if (_triggeringRoutine != null)
					{
						StopCoroutine(_triggeringRoutine);
					}

					TriggerTrap();
				}

				for (int i = behaviors.Length - 1; i >= 0; i--)
				{
					if(damageTriggersTrap)
						behaviors[i].trapBehavior.Stop();
				}

				DestroyActor(destroyActorTime);
				State = States.Dead;
			}

			return damage;
		}

		public override void OnStartSlave()
		{
			base.OnStartSlave();
			_trapGeo = Geometry as BaseTrapGeometry;
		}

		protected override void OnDestroyActor()
		{
			base.OnDestroyActor();
			if (triggerRelay)
			{
				triggerRelay.OnTriggerEnterCallback -= _OnTriggerEnter;
				triggerRelay.OnTriggerExitCallback -= _OnTriggerExit;
			}

			if (receiver)
			{
				receiver.OnDamageReceivedCallback -= _OnDamageReceived;
			}

			_trapGeo.Expire();
		}
		#endregion

		/// <summary>
		/// Activates every holder whose id matches, so several behaviors may share one id.
		/// </summary>
		public void ActivateBehavior(int id)
		{
			for (int i = behaviors.Length - 1; i >= 0; i--)
			{
				if (behaviors[i].id == id)
				{
					behaviors[i].trapBehavior.Activate();
				}
			}
		}

		/// <summary>
		/// Repeated calls before the trap rearms do nothing.
		/// </summary>
		public void TriggerTrap()
		{
			if (_triggered)
				return;
			_triggered = true;
			_trapGeo.TriggerTrap();
			_activeRoutines = behaviors.Length;
		}

		#region Triggering

		void _OnTriggerEnter(Collider col)
		{
			if (_triggered || State == States.Dead)
				return;

			if (!PhysicsUtils.CheckColliderAgainstMask(col, triggerMask))
				return;

			if (!string.IsNullOrEmpty(collidingTag))
				if (!collidingTag.Equals(col.tag))
					return;

			// The set ignores a collider already tracked; a countdown starts only for the first
			// collider while none runs.
			_colliders.Add(col);
			if (_colliders.Count == 1 && !_triggerRoutineRunning)
			{
				if (_triggeringRoutine != null)
				{
					StopCoroutine(_triggeringRoutine);
				}

				_triggeringRoutine = StartCoroutine(_TriggeringRoutine());
			}
		}

		/// <summary>
		/// Exits are filtered like entries but not blocked by the triggered or dead state, so the
		/// set stays current for rearming.
		/// </summary>
		void _OnTriggerExit(Collider col)
		{
			if (!PhysicsUtils.CheckColliderAgainstMask(col, triggerMask))
				return;

			if (!string.IsNullOrEmpty(collidingTag))
				if (!collidingTag.Equals(col.tag))
					return;

			_colliders.Remove(col);
		}

		/// <summary>
		/// Example: triggerDelay 1 and colliderCheckRate 0.3 need four checks (0.7, 0.4, 0.1,
		/// -0.2), about 1.2 seconds, before firing.
		/// </summary>
		IEnumerator _TriggeringRoutine()
		{
			_triggerRoutineRunning = true;
			_trapGeo.Prepare(true);
			_triggerTimeLeft = triggerDelay;
			while (_triggerTimeLeft > 0)
			{
				yield return new WaitForSeconds(colliderCheckRate);
				_triggerTimeLeft -= colliderCheckRate;

				// Destroyed or inactive colliders are pruned here so they don't keep the count
				// above zero.
				_colliders.RemoveWhere((c) => c == null || !c.gameObject.activeInHierarchy);

				// && binds tighter than ||: the countdown cancels when no colliders remain and no
				// override is set, or whenever the trap is dead.
				if (_colliders.Count == 0 && !_triggerOverride || State == States.Dead)
				{
					_triggerRoutineRunning = false;
					_trapGeo.Prepare(false);
					yield break;
				}
			}
			_triggerRoutineRunning = false;
			_trapGeo.Prepare(false);

			TriggerTrap();

			// Only countdown triggers use up a reactivation; a damage-fired trap does not.
			_reactivationsLeft--;
		}
		#endregion

		[System.Serializable]
		public struct BehaviorHolder
		{
			public int id;
			public BaseTrapBehavior trapBehavior;
		}
	}
}
