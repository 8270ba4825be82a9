/*
 * Turns named animation events into camera shakes. While enabled, it listens to the sibling
 * AnimatorEventReceiver. For each entry whose name matches the event, it picks a random curve from
 * that entry's CurveSet and passes it to GameCamera.Shake.
 */
using UnityEngine;
using TalviNix;
using TalviNix.Utils;

[RequireComponent(typeof(AnimatorEventReceiver))]
public class AnimatorEventCameraShake : MonoBehaviour
{
	#region Constants and Structs

	[System.Serializable]
	public class AnimEventShake
	{
		public string 			eventName;
		public CurveSet			cameraShake;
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

	public AnimEventShake[]			shakes;

	#endregion

	#region Unity Engine Events

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable means a disabled component stops reacting,
	/// and re-enabling does not add a second subscription.
	/// </summary>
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
	/// Every matching entry fires, so duplicate names stack their shakes, and entries with no
	/// CurveSet are skipped.
	/// </summary>
	protected void OnAnimatorEvent(string name)
	{
		if (shakes != null)
		{
			for (int i = 0; i < shakes.Length;i++)
            {
                if (shakes[i].eventName.Equals(name) && shakes[i].cameraShake != null)
                {
                    GameCamera.instance.Shake(shakes[i].cameraShake.GetRandomCurve());
                }
            }
		}
	}

	#endregion
}
