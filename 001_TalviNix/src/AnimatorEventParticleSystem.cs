using UnityEngine;
using System.Collections.Generic;

namespace TalviNix
{
	/// <summary>
	/// Contains the functions that when triggered by an animation event, will either play or stop all particle system barrels
	/// </summary>
	[RequireComponent(typeof(AnimatorEventReceiver))]
	public class AnimatorEventParticleSystem : MonoBehaviour
	{
	    /// <summary>
	    /// Maps animation event names to play or stop calls on particle system roots. It works the
	    /// same way as the object enabler.
	    /// </summary>
	    private AnimatorEventReceiver _receiver;
		/// <summary>
		/// Contains the event name and the particle system that will be played/stopped
		/// </summary>
		public AnimEventObjectEnabler[] actions;

	    /// <summary>
	    /// This dictionary will contain an action that will start/stop an array of Particle Systems by their animation event name
	    /// </summary>
	    private Dictionary<string, System.Action> _particleSysActions;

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
	        _particleSysActions = new Dictionary<string, System.Action>();
	        // Later entries run first when several share an event name, since their delegates are
	        // combined in reverse order.
	        for (int i = actions.Length - 1; i >= 0; --i)
	        {
	            if(_particleSysActions.ContainsKey(actions[i].animEvent))
	            {
	                // The struct method is captured as a delegate, which boxes a copy. Changes
	                // made to the array after Awake are not seen.
	                _particleSysActions[actions[i].animEvent] += actions[i].ParticleSystemAction;
	            }
	            else
	            {
	                _particleSysActions.Add(actions[i].animEvent, actions[i].ParticleSystemAction);
	            }
	        }
	    }

	    private void OnEnable()
	    {
	        if (Receiver)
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
	    protected void OnAnimatorEvent(string name)
		{
			if (actions == null)
			{
				return;
			}

	        System.Action action;
	        if (_particleSysActions.TryGetValue(name, out action))
	        {
	            action.Invoke();
	        }
		}

		/// <summary>
		/// Module class contains a key-value pair fro animation event string and ParticleSystem class
		/// </summary>
		[System.Serializable]
		public struct AnimEventObjectEnabler
		{
			public string animEvent;
			public EventAction action;
			public ParticleSystem particleSystemRoot;

			public void ParticleSystemAction()
			{
				switch (action)
				{
					case EventAction.PLAY:
						_PlayParticleSystem(particleSystemRoot);
						break;
					case EventAction.STOP:
						_StopParticleSystem(particleSystemRoot);
						break;
				}
			}

			private void _PlayParticleSystem(ParticleSystem pSystem)
			{
				if (pSystem == null)
				{
					return;
				}
				// The true argument plays the child systems as well.
				pSystem.Play(true);
			}

			private void _StopParticleSystem(ParticleSystem pSystem)
			{
				if (pSystem == null)
				{
					return;
				}
				// Emission stops but live particles fade out naturally, and children are included.
				pSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			}
		}

		public enum EventAction
		{
			PLAY,
			STOP
		}
	}
}
