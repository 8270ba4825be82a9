/*
 * Base for objectives held by a board. Attach records the board and, for a nonzero lifeTime,
 * starts a job that waits that many seconds and then removes the objective from the board. Release
 * kills the job so a removed objective is not removed again later. Overrides must call these base
 * versions or Board stays unset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public abstract class AIObjective
    {
        public ObjectiveDesignation designation;
        public int priority;

        public float lifeTime;

        public AIObjectiveBoard Board { get; private set; }

        private Job _destroyJob;
        
        public abstract GameObject GetObject();
        public abstract Vector3 GetPosition();
        public abstract float GetDistanceToFootprint(Vector3 position, out bool inside);

        public virtual void Attach(AIObjectiveBoard board)
        {
            Board = board;

            if (lifeTime != 0.0f)
            {
                _destroyJob = Job.Create(_WaitDestroy(), true);
            }
        }

        public virtual void Release()
        {
            if (_destroyJob != null)
            {
                _destroyJob.Kill();
                _destroyJob = null;
            }
        }

        IEnumerator _WaitDestroy()
        {
            yield return new WaitForSeconds(lifeTime);

            Board.RemoveObjective(this);
        }
    }
}
