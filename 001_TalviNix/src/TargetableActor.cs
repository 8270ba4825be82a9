/*
 * Actor that can be attacked: it caches its transform and sets up an ActorAttackTarget on start or
 * first access. It also wires its modifier stack to its control channel, with a validator that
 * rejects modifiers outside the live states.
 */
using UnityEngine;

namespace TalviNix
{
	public class TargetableActor : Actor
	{
		public const ushort e_modifierCommands = 233;

		protected Transform _transform;
		protected ActorAttackTarget _actorAttackTarget;

		/// <summary>
		/// Hides Component.transform behind a cached lookup; subclasses may override it.
		/// </summary>
		public new virtual Transform transform
		{
			get
			{
				if (_transform == null)
					_transform = base.transform;

				return _transform;
			}
		}

		public virtual ActorAttackTarget AttackTarget
		{
			get
			{
				if (_actorAttackTarget == null)
					_SetupAttackTarget();

				return _actorAttackTarget;
			}
		}

		public override void OnStartSlave()
		{
			base.OnStartSlave();
			_SetupAttackTarget();
		}

		public override void OnStartMaster()
		{
			base.OnStartMaster();
			_SetupAttackTarget();
		}

		/// <summary>
		/// Setup runs once; if the component is missing, AttackTarget retries on each access and
		/// returns null.
		/// </summary>
		protected virtual void _SetupAttackTarget()
		{
			if (_actorAttackTarget == null)
			{
				_actorAttackTarget = GetComponent<ActorAttackTarget>();
				if (_actorAttackTarget != null)
					_actorAttackTarget.Setup(this, null);
			}
		}

		protected override void _AttachModifierStack()
		{
			ModifierStack = GetComponent<ModifierStack>();
			if (ModifierStack == null)
				return;

			ModifierStack.OwnerEntity = this;
			// Modifier operations use command id e_modifierCommands and relay over the actor's
			// control channel.
			ModifierStack.ModifierOperationsCommandId = e_modifierCommands;
			ModifierStack.ModifiersRelayChannel = _controlEventsChannel;
			ModifierStack.OnValidateModifier += _OnModifierValidation;
		}

		protected virtual bool _OnModifierValidation(EntityId issuingId, int modifierId)
		{
			// Modifiers are accepted only while the actor is Spawned, Active or Alive, so dead actors
			// reject them.
			return State == States.Active || State == States.Spawned || State == States.Alive;
		}

		protected virtual bool _AddModifierHandler(int modId, EntityId entityId)
		{
			return ModifierStack && ModifierStack.AddModifier(modId, entityId);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_actorAttackTarget)
				_actorAttackTarget.Unregister();
		}
	}
}
