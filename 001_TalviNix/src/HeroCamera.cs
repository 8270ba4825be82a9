/*
 * Follows a target from behind and above, using its own distance, height and preferred pitch
 * fields. There is no obstruction handling and the target is never hidden. Each LateUpdate
 * computes the pose in GetDesiredPosAndRot and applies it directly or with time-scaled damping.
 * Start sets the starting pitch, and forward move input pulls the pitch back toward
 * preferredCamAngle. BlackWhiteEffect fades the greyscale post effect as BossCamera does.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TalviNix
{
    public class HeroCamera : GameCamera
    {
        [Space]
        public float camSmoothOutVel = 10f;
        public float camColDistance = 1f;

		[Space]
		public bool useDamping;
		[Range(0.01f, 10)] public float followRotationDamping;//higher = looser, slow camera rotation while following
		[Range(0.01f, 10)] public float followPositionDamping;//higher = slower, doesn't follow if moving too fast

		public Vector3 targetPosOffset;

        private bool _followTarget = true;
        private float _colDist = Mathf.Infinity;

		public float camVerticalAngleUp = 15;
		public float camVerticalAngleDown = 10;
		public float camVerticalInputScalar = 0.5f;
		/// <summary>
		/// Pitch return rate per second, scaled by vertical input; 0 turns the pull off.
		/// </summary>
		public float camVerticalRetreatFactor = 0.5f;
		public float camHeight;
		public float camDist;
		/// <summary>
		/// Starting pitch in degrees, and the angle the retreat Lerp pulls toward.
		/// </summary>
		public float preferredCamAngle;

		private BlackWhitePostEffect _blackWhiteEffect;

		private Transform _target;
		private bool _hideCamTarget;
		private float _currentCamAngle;

		public AnimationCurve _camVerticalCurveUp;
		public AnimationCurve _camVerticalCurveDown;

		protected override void Awake()
		{
			base.Awake();
		}

		private void Start()
		{
			// Init 
			UpdateServerParams();
		}

		/// <summary>
		/// Does not call base.LateUpdate, so the shake offset is not applied to this camera's
		/// transform.
		/// </summary>
		protected override void LateUpdate()
		{
			// Without a target, the transform keeps whatever pose it last had.
			if(_followTarget && _target) {
				// Compute desired camera position & rotation
				Vector3 desiredPos;
				Quaternion rot;
				GetDesiredPosAndRot(out rot, out desiredPos);

				// Update position & rotation
				if(useDamping) {// smooth transition
					// Factor is deltaTime times damping; 3 at 50 fps covers 6% of the remaining
					// gap per frame.
					transform.position = Vector3.Lerp(transform.position, desiredPos, Time.deltaTime * followPositionDamping);
					transform.rotation = Quaternion.Slerp(transform.rotation, rot, Time.deltaTime * followRotationDamping);
				} else {
					transform.position = desiredPos;
					transform.rotation = rot;
				}
			}
		}

		// ------------------------ Server ------------------------
		public void UpdateServerParams()
		{
			// Resets the running pitch to the preferred angle, undoing any drift.
			_currentCamAngle = preferredCamAngle;
		}

		// ------------------------ Tracking/Helpers ------------------------
		#region Tracking/Helpers
		public static bool IsWithinViewport(Vector3 position)
		{
			if(instance) {
				Vector3 pt = instance.Cam.WorldToViewportPoint(position);
				if(pt.x < 1 && pt.y < 1 && pt.x > 0 && pt.y > 0) {
					return true;
				}
			}
			return false;
		}

		public void SetTarget(Transform newTarget, bool isGhost = false)
		{
			_target = newTarget;
		}

		public void BlackWhiteEffect(bool toggle)
		{
			if(_blackWhiteEffect == null)
				_blackWhiteEffect = GetComponent<BlackWhitePostEffect>();

			// Stopping by name first keeps two fades from writing the factor at once.
			StopCoroutine("BlackWhiteEffectRoutine");
			if(toggle) {
				StartCoroutine("BlackWhiteEffectRoutine", true);
			} else {
				StartCoroutine("BlackWhiteEffectRoutine", false);
			}
		}

		private void GetDesiredPosAndRot(out Quaternion rot, out Vector3 pos)
		{
			// A target at the origin facing +z, with camDist 5 and camHeight 2, puts the camera at
			// (0,2,-5).
			pos = _target.position
                - (_target.forward * camDist)
				+ (Vector3.up * camHeight);

			// Update look up/down camera angle
			float camAngle = 0;

			if(camAngle > 0) {
				// If looking up, lerp _currentCamAngle slowly towards _preferredCamAngle
				camAngle *= _camVerticalCurveUp.Evaluate(Mathf.Clamp01((preferredCamAngle - _currentCamAngle) / camVerticalAngleUp)) * camVerticalAngleUp;
			} else {
				camAngle *= _camVerticalCurveDown.Evaluate(Mathf.Clamp01((_currentCamAngle - preferredCamAngle) / camVerticalAngleDown)) * camVerticalAngleDown;
			}
			_currentCamAngle -= camAngle;

			// When camera angle retreat factor. Lerp current cam angle to preferred angle when moving forward
			if(camVerticalRetreatFactor > 0) {
				float playerVertMoveInput = 0;
				if(HeroController.instance) {
					playerVertMoveInput = HeroController.instance.MoveDirection.y;
				}

				// Negative input makes the factor negative, which Mathf.Lerp clamps to 0, so only
				// forward input restores the pitch.
				_currentCamAngle = Mathf.Lerp(_currentCamAngle, preferredCamAngle, camVerticalRetreatFactor * Time.deltaTime * playerVertMoveInput);
			}

			// Compute rotation
			rot = Quaternion.Euler(_currentCamAngle, _target.rotation.eulerAngles.y, 0);
        }

		#endregion Tracking/Helpers

		#region Callbacks

		void OnLocalPlayerReady()
		{
			SetTarget(PlayerEntity.Instance.transform);
		}
		#endregion //CALLBACKS

		// ------------------------ Coroutines ------------------------
		IEnumerator BlackWhiteEffectRoutine(bool toggle)
		{
			if(toggle && _blackWhiteEffect.enabled == false) { _blackWhiteEffect.enabled = true; _blackWhiteEffect.greyscaleFactor = 0; }
			float initialFactor = _blackWhiteEffect.greyscaleFactor;
			float targetFactor = toggle ? 1 : 0;
			float time = 0;
			float fadeTime = 1.2f;
			// The do-while writes the factor at least once, even if a frame's deltaTime exceeds
			// fadeTime.
			do {
				_blackWhiteEffect.greyscaleFactor = Mathf.Lerp(initialFactor, targetFactor, time / fadeTime);
				time += Time.deltaTime;
				yield return null;
			} while(time < fadeTime);
			if(!toggle) _blackWhiteEffect.enabled = false;
		} 
	} 
}
