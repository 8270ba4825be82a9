/*
 * Objective that targets a player's avatar state and answers with its object, position, footprint
 * distance and hit point share. It removes itself from its board when the avatar's attack target
 * unregisters. AvatarState must be set before Attach, or that hook is not installed, and Release
 * removes the hook again.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIPlayerObjective : AIObjective, IAITarget 
	{
		protected AvatarState		_avatarState;
		private Transform			_avatarTransform;

		public virtual AvatarState	AvatarState {
			get {
				return _avatarState;
			}
			set {
				_avatarState = value;
				if (_avatarState)
				{
					_avatarTransform = _avatarState.transform;
				}
			}
		}

		public override void Attach (AIObjectiveBoard board)
		{
			base.Attach (board);
			if (AvatarState && AvatarState.AttackTarget)
			{
				AvatarState.AttackTarget.OnUnregister += _OnUnregister;
			}
		}
		public override void Release ()
		{
			base.Release ();
			if (AvatarState && AvatarState.AttackTarget)
			{
				AvatarState.AttackTarget.OnUnregister -= _OnUnregister;
			}
		}

		public override GameObject	GetObject ()
		{
			if (AvatarState != null)
				return AvatarState.gameObject;
			else
				return null;
		}

		public override Vector3		GetPosition ()
		{
			// Returns the zero vector when no avatar state has been set.
			if (_avatarTransform == null)
				return Vector3.zero;
			else
				return _avatarTransform.position;
		}

		public override float GetDistanceToFootprint (Vector3 position, out bool inside)
		{
			// Needs a set avatar state, because this query has no null check on it.
			return _avatarState.PlayerCollision.GetDistanceToFootprint (position, out inside);
		}

		public float HitPointsPercentage ()
		{
			if (AvatarState != null)
			{
				// Returns current hit points over maximum hit points, and 0 when no avatar state
				// is set.
				return (AvatarState.HitPoints / AvatarState.MaxHitPoints);
			}
			return 0f;
		}

		private void _OnUnregister ()
		{
			Board.RemoveObjective (this);
		}
	}
}
