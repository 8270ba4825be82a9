using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Tracks the smoothed per-frame change in position and rotation of the object it is attached to.
/// </summary>
public class PositionTracker : MonoBehaviour {

	//Improve the precision of DeltaPos on low FPS
	public float refFPS;

	//current position of the tracked object
	private Transform _transform;
	private Vector3 _position;
	private Quaternion _rotation;
	private float _deltaPos;
	private float _deltaRot;

	public float posSmooth = 0.01f;
	public float rotSmooth = 0.01f;

	private bool _tracking = false;

	public Rigidbody interpolateRigidbody;

	public float DeltaPos {
		get { return _deltaPos; }
		// The setter blends towards the value rather than replacing it: with posSmooth 0.01 each
		// set moves 1% of the way.
		set { _deltaPos = Mathf.Lerp(_deltaPos, value, posSmooth); }
	}

	public float DeltaRot {
		get { return _deltaRot; }
		set { _deltaRot = Mathf.Lerp(_deltaRot, value, rotSmooth); }
	}

	//Enable tracking on the server or when not networked
	void Awake() {
		// Tracking runs on the server or when neither server nor client is active, so a
		// client-only instance leaves both deltas at zero.
		if (NetworkServer.active || (!NetworkServer.active && !NetworkClient.active)) {
			_tracking = true;
		}
		_transform = this.transform;
		_position = _transform.position;
		_rotation = _transform.rotation;
	}

	//Update the smoothed position and rotation deltas
	void Update() {
		if (_tracking) {
			if (refFPS != 0) {
				// Dividing by refFPS * deltaTime expresses movement per reference frame: at refFPS
				// 60 and a 1/30 s frame, a 0.2 move counts as 0.1.
				_deltaPos = Mathf.Lerp (_deltaPos, (Vector3.Magnitude (transform.position - _position) / (refFPS * Time.deltaTime)), posSmooth);
				// DeltaAngle gives the signed shortest yaw change, so turning from 359 to 1
				// degrees reads as +2, not -358.
				_deltaRot = Mathf.Lerp (_deltaRot, (Mathf.DeltaAngle (_rotation.eulerAngles.y, transform.rotation.eulerAngles.y) / (refFPS * Time.deltaTime)), rotSmooth);
			} else {
				_deltaPos = Mathf.Lerp (_deltaPos, (Vector3.Magnitude (transform.position - _position)), posSmooth);
				_deltaRot = Mathf.Lerp (_deltaRot, (Mathf.DeltaAngle (_rotation.eulerAngles.y, transform.rotation.eulerAngles.y)), rotSmooth);
			}

			// Stored after the deltas so the next frame compares against this one; on the first
			// frame the baseline is the pose captured in Awake.
			_position = transform.position;
			_rotation = transform.rotation;
		}
	}
}
