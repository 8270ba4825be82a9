/*
 * Picks the densest cluster of living hero players as a target point for the boss. Each Evaluate
 * rebuilds the groups from scratch. Every alive hero joins the largest group whose center passes
 * the vikingGroupRadius test, or else starts a new group; each group's center is the mean of its
 * members. The best group's center is published along with its share of all alive heroes and the
 * horizontal distances from the cursor and from the boss to that center.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class AIBossRageTargetSensor : AISensor
	{
	    /// <summary>
	    /// A running cluster of positions. The center is recomputed as the mean after every
	    /// addition, so it drifts as members join.
	    /// </summary>
	    private class TargetGroup
	    {
	        public TargetGroup()
	        {
	            _targets = new List<Vector3>();
	        }

	        public void AddTarget(Vector3 target)
	        {
	            if (_targets == null)
	            {
	                _targets = new List<Vector3>();
	            }
	            _targets.Add(target);

	            _center = Vector3.zero;
	            for (int i = 0, icount = _targets.Count; i < icount; i++)
	            {
	                _center += _targets[i];
	            }
	            // Example: members at (0,0,0) and (10,0,0) give a center of (5,0,0). The count is
	            // at least one after the Add, so there is no division by zero.
	            _center /= _targets.Count;
	        }

	        public Vector3 Center()
	        {
	            return _center;
	        }

	        public int TargetCount()
	        {
	            return _targets.Count;
	        }

	        List<Vector3> _targets;
	        Vector3 _center;
	    }

	    /// <summary>
	    /// Join threshold, in world units, compared with the value V3DeltaMagnitude gives for a
	    /// hero and a group center.
	    /// </summary>
	    public float vikingGroupRadius = 20.0f;

	    public AIVector3Property TargetPosition;
	    public AIFloatProperty CursorToTargetDistance;
	    public AIFloatProperty BossToTargetDistance;
	    public AIFloatProperty TargetScore;

	    private List<TargetGroup> _targetGroups = new List<TargetGroup>();
		private BossAvatarState _avatarState;
		private BossController _controller;
		private BossCursor _cursor;
		private Vector3 _targetPos;
		private Vector3 _delta;

		public override void Initialize()
		{
			base.Initialize();

			if (Agent.Owner)
			{
				_controller = Agent.Owner.GetComponent<BossController>();
				_cursor = _controller.Cursor;
				_avatarState = _controller.AvatarState as BossAvatarState;
		    }
		}

		public override void Evaluate()
		{
			base.Evaluate();

			if (Agent == null || _avatarState == null)
			{
				return;
			}

		    // Build our target groups
		    _targetGroups.Clear();
		    int bestGroupSize = 0;
		    TargetGroup bestGroup = null;
		    int targetCandidatesCount = 0;
		    for (int i = 0; i < PlayerEntity.allHeroPlayers.Count; i++)
		    {
		        HeroPlayer hp = PlayerEntity.allHeroPlayers[i] as HeroPlayer;
		        // Heroes that are not alive are skipped and do not count toward the score's
		        // divisor.
		        if (hp.AvatarState.CurrentState != AvatarState.State.Alive)
		            continue;

		        Vector3 vikingPos = hp.transform.position;
		        // Holds the size of the largest qualifying group found so far. The strict
		        // comparison keeps the earliest group on ties.
		        int insertIndex = 0;
		        int adjacentIndex = -1;
		        for (int j = 0, jcount = _targetGroups.Count; j < jcount; j++)
		        {
		            TargetGroup tg = _targetGroups[j];
		            if (VectorMath.V3DeltaMagnitude(vikingPos, tg.Center()) < vikingGroupRadius
		                && tg.TargetCount() > insertIndex)
		            {
		                insertIndex = tg.TargetCount();
		                adjacentIndex = j;
		                
		            }
		        }

		        TargetGroup targetGroup = null;
		        if (adjacentIndex == -1)
		        {
		            targetGroup = new TargetGroup();
		            _targetGroups.Add(targetGroup);
		 
		        }
		        else
		        {
		            targetGroup = _targetGroups[adjacentIndex];
		        }

		        targetGroup.AddTarget(vikingPos);

		        // Tracks the largest group as heroes are added. On a tie, the group that reached
		        // that size first stays best.
		        if (targetGroup.TargetCount() > bestGroupSize)
		        {
		            bestGroupSize = targetGroup.TargetCount();
		            bestGroup = targetGroup;
		        }

		        targetCandidatesCount++;
		    }

		    // Evaluate best target
		    if (bestGroup != null)
		    {
		        // The score is the fraction of alive heroes in the best group; for example, 3 of 4
		        // gives 0.75. bestGroup is set only after at least one hero is counted, so the
		        // divisor is non-zero.
		        TargetScore.Value = (float)bestGroup.TargetCount() / targetCandidatesCount;
		        _targetPos = bestGroup.Center();
		    }
		    else
		    {
		        // With no alive heroes the target falls back to the world origin with a score of
		        // 0.
		        _targetPos = Vector3.zero;
		        TargetScore.Value = 0.0f;
		    }

			// Update any target object holders
			TargetPosition.Value = _targetPos;
			CursorToTargetDistance.Value = VectorMath.V3DeltaMagnitudeXZ(_targetPos, _cursor.GetPosition());
			BossToTargetDistance.Value = VectorMath.V3DeltaMagnitudeXZ(_avatarState.transform.position, _targetPos);
		}
	}
}
