/*
 * Turns named animation events into camera focus events. While enabled, it listens to the sibling
 * AnimatorEventReceiver. Each incoming event name is matched against the focus table, and every
 * matching entry's camera event is played on the shared GameCamera instance.
 */
using UnityEngine;
using TalviNix.Utils;
using TalviNix;

[RequireComponent(typeof(AnimatorEventReceiver))]
public class AnimatorEventCameraFocus : MonoBehaviour
{
	#region Constants and Structs

	[System.Serializable]
	public struct AnimEventFocus
	{
		public string eventName;
		public GameCamera.GameCameraEvent focusEvent;
	}

	#endregion

	#region Internal Variables and References

	AnimatorEventReceiver 	_receiver;

	/// <summary>
	/// Fetches the receiver from the same GameObject on first use and caches it, so later accesses
	/// skip the GetComponent lookup.
	/// </summary>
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

	public AnimEventFocus[] focus;

	#endregion

	#region Unity Engine Events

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
	/// Matching is an exact, case-sensitive string compare, and every matching entry plays, so two
	/// entries with the same name both fire. Nothing happens when the table is null or no
	/// GameCamera instance exists.
	/// </summary>
	protected void OnAnimatorEvent(string name)
	{
		if (focus != null && GameCamera.instance)
		{
            for (int i = 0; i < focus.Length;i++)
            {
                if (focus[i].eventName.Equals(name))
                {
                    GameCamera.instance.PlayEvent(focus[i].focusEvent);
                }
            }
		}
	}

	#endregion
}
