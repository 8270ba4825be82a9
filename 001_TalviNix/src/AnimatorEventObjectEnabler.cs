using UnityEngine;
using System.Collections.Generic;

namespace TalviNix
{
	/// <summary>
	/// Contains the functions that when triggered by an animation event, will enable or disable game objects
	/// </summary>
	[RequireComponent(typeof(AnimatorEventReceiver))]
	public class AnimatorEventObjectEnabler : MonoBehaviour
	{
	    /// <summary>
	    /// Maps animation event names to enable or disable lists, and runs them when the receiver
	    /// on the same object raises that name.
	    /// </summary>
	    private AnimatorEventReceiver _receiver;
		/// <summary>
		/// Contains the event name and the game objects that will be enabled/disabled
		/// </summary>
		public AnimEventObjectEnabler[] actions;

		/// <summary>
		/// This dictionary will contain an action that will enable/disable game objects by their animation event name
		/// </summary>
		private Dictionary<string, System.Action> _actionsTable;

	    protected AnimatorEventReceiver Receiver
	    {
	        get
	        {
	            if(_receiver == null)
	            {
	                _receiver = GetComponent<AnimatorEventReceiver>();
	            }
	            return _receiver;
	        }
	    }

	    private void Awake()
	    {
	        _actionsTable = new Dictionary<string, System.Action>();
	        // Entries that share an event name are combined into one multicast delegate. Because
	        // the loop runs backwards, the later array entries run first.
	        for (int i = actions.Length - 1; i >=0; --i)
	        {
	            if(_actionsTable.ContainsKey(actions[i].animEvent))
	            {
	                _actionsTable[actions[i].animEvent] += actions[i].Execute;
	            }
	            else
	            {
	                // A null animEvent would throw here, since dictionary keys cannot be null.
	                _actionsTable.Add(actions[i].animEvent, actions[i].Execute);
	            }
	        }
	    }

	    private void OnEnable()
	    {
	        if(Receiver)
	        {
	            Receiver.OnAnimatorEvent += OnAnimatorEvent;
	        }
	    }

	    private void OnDisable()
	    {
	        if (Receiver)
	        {
	            Receiver.OnAnimatorEvent -= OnAnimatorEvent;
	        }
	    }

	    /// <summary>
	    /// When the animation receives an event, this method is triggered using the event name as the key to the dictionary to find the action to perform
	    /// </summary>
	    /// <param name="name">Name of the event received from the animation clip</param>
	    public void OnAnimatorEvent(string name)
		{
			// Events raised before Awake has built the table would find it null. The check here
			// only covers a null actions array.
			if (actions == null)
			{
				return;
			}

	        System.Action action;
	        if(_actionsTable.TryGetValue(name, out action))
	        {
	            action.Invoke();
	        }
		}

		/// <summary>
		/// Module class contains a key-value pair fro animation event string and a corresponding action
		/// </summary>
		[System.Serializable]
		public class AnimEventObjectEnabler
		{
			/// <summary>
			/// Animation event name
			/// </summary>
			public string animEvent;

			/// <summary>
			/// The action that will be performed when the animation event is triggered
			/// </summary>
			public EventAction action;

			/// <summary>
			/// All the gameobjects that will be activated or deactivated when event is triggered
			/// </summary>
	        public GameObject[] gameObjects;

			/// <summary>
			/// Calls the appropriate function based on action provided
			/// </summary>
			public void Execute()
			{
				// NONE and any other value fall through and do nothing.
				switch (action)
				{
					case EventAction.ENABLE:
						_EnableAllObjects(gameObjects);
						break;
					case EventAction.DISABLE:
						_DisableAllObjects(gameObjects);
						break;
				}
			}

	        /// <summary>
	        /// Null slots in the array are skipped, so missing references do not stop the rest.
	        /// </summary>
	        protected virtual void _DisableAllObjects(GameObject[] objects)
	        {
	            if (objects == null)
	            {
	                return;
	            }
	            for (int i = 0; i < objects.Length; ++i)
	            {
	                if (objects[i] != null)
	                {
	                    objects[i].SetActive(false);
	                }
	            }
	        }

	        protected virtual void _EnableAllObjects(GameObject[] objects)
	        {
	            if (objects == null)
	            {
	                return;
	            }
	            for (int i = 0; i < objects.Length; ++i)
	            {
	                if (objects[i] != null)
	                {
	                    objects[i].SetActive(true);
	                }
	            }
	        }
		}

		public enum EventAction
		{
			NONE, // Placeholder value in the Inspector. Will not cause anything to happen when selected
			ENABLE,
			DISABLE
		}
	}
}
