/*
 * Plays sounds in response to named animation events. Awake builds a table mapping each event name
 * to a combined delegate of every entry's PlaySound, so one event can drive several audio sources.
 * While enabled, the component listens to the sibling AnimatorEventReceiver and invokes the
 * delegate stored for each incoming name.
 */
using UnityEngine;
using System.Collections.Generic;
using TalviNix;
using TalviNix.Utils;

[RequireComponent(typeof(AnimatorEventReceiver))]
public class AnimatorEventSounds : MonoBehaviour
{
	#region Constants and Structs

	[System.Serializable]
	public class AnimEventSounds
	{
		public string 			animEvent;
		public AudioSource 		source;
		public AudioClipList	sounds;
		public bool				oneShot = true;

		/// <summary>
		/// Passes the source by reference to the clip list along with the oneShot flag. An entry
		/// that lacks either its clip list or its source stays silent.
		/// </summary>
		public void PlaySound()
		{
			if (sounds != null && source != null)
			{
				sounds.Play(ref source, oneShot);
			}
		}
	}

	#endregion

	#region Internal Variables and References

	AnimatorEventReceiver 	_receiver;

	protected AnimatorEventReceiver Receiver
	{
		get
		{
			if (_receiver == null)
			{
				_receiver = GetComponent<AnimatorEventReceiver>();
			}
			return _receiver;
		}
	}

	#endregion

	#region World-reference Variables

	public AnimEventSounds[]					sounds;

	private Dictionary<string, System.Action>	_soundTable;

	#endregion

	#region Unity Engine Events

	private void Awake()
	{
		_soundTable = new Dictionary<string, System.Action>();

		// The array is walked backwards, so when entries share an event name the later entry's
		// PlaySound is added first. For example, entries 0 and 2 both on "Step" play entry 2 and
		// then entry 0.
		for (int i = sounds.Length-1; i >= 0; i--)
		{
			if (_soundTable.ContainsKey(sounds[i].animEvent))
			{
				_soundTable[sounds[i].animEvent] += sounds[i].PlaySound;
			}
			else
			{
				_soundTable.Add(sounds[i].animEvent, sounds[i].PlaySound);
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

	#endregion

	#region Event Handling

	/// <summary>
	/// Names missing from the table are ignored. The lookup uses the dictionary's default string
	/// comparer, so it is exact and case-sensitive.
	/// </summary>
	protected void OnAnimatorEvent(string name)
	{
		if (sounds != null)
		{
			if (_soundTable.TryGetValue(name, out System.Action soundAction))
			{
				if (soundAction != null)
				{
					soundAction.Invoke();
				}
			}
		}
	}

	#endregion
}
