/*
 * Tracks an agent's objectives, at most one per game object, plus named groups. AddObjective
 * settles a clash on the same object by priority, attaches the winner and raises OnObjectiveAdded.
 * RemoveObjective releases the objective, drops it from both collections and raises
 * OnObjectiveRemoved. Awake creates the collections, so nothing can be added before it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    
    public class AIObjectiveBoard : MonoBehaviour
    {
        private HashSet<AIObjective> _objectives;
        /// <summary>
        /// Keyed by each objective's GetObject result. It must stay in step with _objectives, and a
        /// null object cannot serve as a key.
        /// </summary>
        private Dictionary<GameObject, AIObjective> _objectiveMap;
        private Dictionary<string, AIObjectiveGroup> _objectiveGroups;

        public Action<AIObjective> OnObjectiveAdded;
        public Action<AIObjective> OnObjectiveRemoved;
        
        private void Awake()
        {
            _objectives = new HashSet<AIObjective>();
            _objectiveMap = new Dictionary<GameObject, AIObjective>();
            _objectiveGroups = new Dictionary<string, AIObjectiveGroup>();
        }

        public void RegisterGroup(AIObjectiveGroup group)
        {
            _objectiveGroups[group.name] = group;
        }

        public AIObjectiveGroup GetGroup(string name)
        {
            AIObjectiveGroup group = null;
            _objectiveGroups.TryGetValue(name, out group);
            
            return group;
        }

        /// <summary>
        /// An existing objective on the same object is replaced only by a strictly higher priority.
        /// An existing 2 loses to a new 3 but keeps its place against another 2.
        /// </summary>
        public void AddObjective(AIObjective objective)
        {
            bool add = true;
            AIObjective current = null;
            
            if (_objectiveMap.TryGetValue(objective.GetObject(), out current))
            {
                // there can be only one
                if (current.priority < objective.priority)
                {
                    RemoveObjective(current);
                }
                else
                {
                    // don't replace, too low
                    add = false;
                }
            }

            if (add)
            {
                _objectives.Add(objective);
                // The removal above has already freed the key, so Dictionary.Add does not meet a
                // duplicate here.
                _objectiveMap.Add(objective.GetObject(), objective);
                objective.Attach(this);

                if (OnObjectiveAdded != null)
                    OnObjectiveAdded(objective);
            }
        }

        public void Clear(ObjectiveDesignation designation, int priority)
        {
            // Matches are gathered first because removing from the HashSet while enumerating it
            // would invalidate the enumeration.
            List<AIObjective> remove = new List<AIObjective>();
            
            foreach (var o in _objectives)
            {
                if (o.designation == designation && o.priority == priority)
                {
                    remove.Add(o);
                }
            }
            
            for(int i=0; i < remove.Count; ++i)
                RemoveObjective(remove[i]);
        }
        
        public void RemoveObjective(AIObjective objective)
        {
            // Null, and objectives not on the board, are ignored, so a second removal of the same
            // objective does nothing. Release runs before the objective leaves the collections.
            if (objective == null) return;

            if (_objectives.Contains(objective))
            {
                objective.Release();
                
                _objectives.Remove(objective);
                _objectiveMap.Remove(objective.GetObject());

                if (OnObjectiveRemoved != null)
                    OnObjectiveRemoved(objective);

            }
        }

        public IEnumerable<AIObjective> GetObjectives()
        {
            // Returns the live set rather than a copy, so callers must not add or remove
            // objectives while enumerating it.
            return _objectives;
        }

        public AIObjective GetObjective(GameObject obj)
        {
            AIObjective objective = null;
            _objectiveMap.TryGetValue(obj, out objective);
            return objective;
        }
        
    }
}
