/*
 * Steers a hero toward one of the best-scored waypoints. Each Execute sorts the candidate
 * waypoints by score, keeps or replaces the current destination, and turns the direction to it
 * into forward and strafe inputs along the camera's flattened axes. A destination with a non-zero
 * rangeScore also triggers an evade toward it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class AIVikingMoveAction : AIAction
	{
		public int				minRangeScore;
		public int				selectRange = 3;
		public int				moveTimeMin = 1;
		public int				moveTimeMax = 3;

		public bool				setDirection = false;

		private HeroController	_controller;
		private Transform		_controllerTransform;
		private List<AIWaypoint> _sortedWaypoints;
		private Vector3			_delta = Vector3.zero;
		private Vector3			_fwd = Vector3.zero;
		private Vector3			_right = Vector3.zero;
		private Vector2			_heading = Vector2.zero;
		private Transform		_cameraTransform;
		private AIWaypoint		_currentDestination;
		private float			_lastMoveTime;
		private float			_currentMoveTime;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);
			if(agent.Owner)
			{
				_controller = agent.Owner.GetComponent<HeroController>();
				_controllerTransform = _controller.transform;
			}

			// Only waypoints with a rangeScore of at least minRangeScore are candidates, and the
			// list is fixed at Initialize. Execute reads index selectRange, so the list needs more
			// than selectRange entries.
			_sortedWaypoints = new List<AIWaypoint>(System.Array.FindAll(_agent.waypointSet.waypoints, w => w.rangeScore >= minRangeScore));
			_cameraTransform = GameCamera.instance.transform;
		}

		public override void Execute()
		{
			base.Execute();

			if(_controller == null)
				return;

			_sortedWaypoints.Sort((a, b) => -a.score.CompareTo(b.score));

			float time = Time.time;
			if(_currentDestination != null)
			{
				if(_currentDestination.rangeScore == 0)
				{
					// A destination with rangeScore 0 is dropped when its score falls below the
					// one at index selectRange or when its random hold time runs out; one with a
					// non-zero rangeScore is dropped on every Execute.
					if(_currentDestination.score < _sortedWaypoints[selectRange].score || time - _lastMoveTime > _currentMoveTime)
					{
						_currentDestination = null;
					}
				}
				else
				{
					_currentDestination = null;
				}
			}

			if(_currentDestination == null)
			{
				_currentDestination = _sortedWaypoints[Random.Range(0, selectRange)];
				if(_currentDestination.rangeScore == 0)
				{
					// Integer Random.Range excludes the maximum, so 1 and 3 give a hold of 1 or 2
					// seconds.
					_currentMoveTime = Random.Range(moveTimeMin, moveTimeMax);
					_lastMoveTime = time;
				}
			}

			VectorMath.V3Sub(_currentDestination.Position, _controllerTransform.position, out _delta);
			_delta = _delta.WithY(0).normalized;
			if(setDirection)
				_controller.Direction = _delta;

			_fwd = _cameraTransform.forward.WithY(0).normalized;
			_right = _cameraTransform.right.WithY(0).normalized;

			float forward = VectorMath.V3Dot(_delta, _fwd);
			float strafe = VectorMath.V3Dot(_delta, _right);

			// Moves z into y so that the Vector2 evade input carries the XZ direction.
			_delta.y = _delta.z;
			_delta.z = 0f;

			Debug.DrawLine(_controllerTransform.position, _currentDestination.Position, Color.magenta, 1f);

			_controller.ForwardSpeed = forward;
			_controller.Strafe = strafe;

			if(_currentDestination.rangeScore != 0 && _controller.AvatarEventsDisablingFlags == 0)
			{
				_controller.Evade = _delta;
				_Cooldown(0.7f);
			}
		}

		public override void End()
		{
			base.End();
			if(_controller == null)
				return;

			_controller.ForwardSpeed = 0f;
			_controller.Strafe = 0f;
			_controller.Evade = Vector2.zero;
			_currentDestination = null;
		}
	}
}
