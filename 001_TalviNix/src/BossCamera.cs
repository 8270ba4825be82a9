/*
 * Places a camera each LateUpdate behind and above a target transform. Distance, height, field of
 * view and base pitch come from BossAvatar.instance. After computing that pose, it casts a ray
 * from the target toward it against the environment layer, pulls the camera in on a hit and eases
 * it back out at camSmoothOutVel once clear. While the kept distance is under 5 units, the
 * target's mesh renderers are switched off. Nothing moves until SetTarget runs, directly or
 * through OnLocalPlayerReady. BlackWhiteEffect fades a greyscale post effect in or out by
 * coroutine.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TalviNix
{
    public class BossCamera : GameCamera
    {
        [Space]
        public float camSmoothOutVel = 10f;
        /// <summary>
        /// Gap kept between a hit point and the camera, measured back along the ray toward the
        /// target.
        /// </summary>
        public float camColDistance = 1f;

		[Space]
		public bool useDamping;
		[Range(0.01f, 10)] public float followRotationDamping;	//higher = looser, slow camera rotation while following
		/// <summary>
		/// Both damping values are multiplied by Time.deltaTime to form the per-frame Lerp/Slerp
		/// factor; 5 at 60 fps gives about 0.083, so the camera closes about 8% of the remaining
		/// gap each frame.
		/// </summary>
		[Range(0.01f, 10)] public float followPositionDamping;	//higher = slower, doesn't follow if moving too fast

		/// <summary>
		/// Added only to the ray origin, not to the point the camera is placed from, so the cast
		/// can start away from the target's pivot.
		/// </summary>
		public Vector3 raycastTargetPosOffset;

        private bool _followTarget = true;
        /// <summary>
        /// Obstruction-limited distance from the target. Starting at infinity means the first hit
        /// always sets it, and with no hit ever it stays infinite and leaves desiredPos untouched.
        /// </summary>
        private float _colDist = Mathf.Infinity;

		[Space]
		public AudioSource audioSource;

		private BlackWhitePostEffect _blackWhiteEffect;

		private Transform _target;
		/// <summary>
		/// Records whether the renderers are currently disabled, so they are toggled only when the
		/// state changes rather than every frame.
		/// </summary>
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

		private void LateUpdate()
		{
			if(_followTarget && _target) {
				// Compute desired camera position & rotation
				Vector3 desiredPos;
				Quaternion rot;
				GetDesiredPosAndRot(out rot, out desiredPos);

				// Obstruction detection
				Vector3 raycastTargetPos = _target.position;
				// The length is kept for the cast, and the vector becomes a unit direction that
				// both collision branches scale by a distance.
				Vector3 raycastVector = desiredPos - raycastTargetPos;
				float rayDistance = raycastVector.magnitude;
				raycastVector /= rayDistance;

				RaycastHit hitInfo;
				// The mask has only the environment layer's bit set, so no other layer can block
				// the camera.
				if(Physics.Raycast(new Ray(raycastTargetPos + raycastTargetPosOffset, raycastVector), out hitInfo, rayDistance, 1 << PhysicsUtils.c_layer_Environment)) {
					float hitDistance = hitInfo.distance - camColDistance;
					// A hit at or inside the current distance snaps the camera in at once; for
					// example, a hit at 6 with camColDistance 1 gives 5, so a camera held at 8
					// jumps to 5.
					if(hitDistance <= _colDist) {
						_colDist = hitDistance;
						desiredPos = hitInfo.point - raycastVector * camColDistance;
					} else {
						// A hit further out grows the distance gradually; from 5, with
						// camSmoothOutVel 10 and deltaTime 0.02, it becomes 5.2 this frame, capped
						// at the new hit distance.
						_colDist += Time.deltaTime * camSmoothOutVel;
						if(_colDist > hitDistance) {
							_colDist = hitDistance;
						}
						desiredPos = raycastTargetPos + raycastVector * _colDist;
					}
				} else {
					// With no hit, the distance eases out toward the full ray length; once it gets
					// there, desiredPos is left as computed.
					if(_colDist < rayDistance) {
						_colDist += Time.deltaTime * camSmoothOutVel;
						if(_colDist > rayDistance) {
							_colDist = rayDistance;
						} else {
							desiredPos = raycastTargetPos + raycastVector * _colDist;
						}
					}
				}

				// Hide target if obscuring camera
				if(_colDist < 5f) {
					if(!_hideCamTarget) {
						_hideCamTarget = true;
						var targetMeshRenderers = _target.GetComponentsInChildren<MeshRenderer>();
						foreach(var meshRenderer in targetMeshRenderers) {
							meshRenderer.enabled = false;
						}
					}
				} else {
					if(_hideCamTarget) {
						_hideCamTarget = false;
						var targetMeshRenderers = _target.GetComponentsInChildren<MeshRenderer>();
						foreach(var meshRenderer in targetMeshRenderers) {
							meshRenderer.enabled = true;
						}
					}
				}

				// Update position & rotation
				if(useDamping) {// smooth transition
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
			// Requires BossAvatar.instance to exist; the pitch set here is the value
			// GetDesiredPosAndRot keeps adjusting every frame.
			_camera.fieldOfView = BossAvatar.instance.camFov;
			_currentCamAngle = BossAvatar.instance.camAngle;
		}

		// ------------------------ Tracking/Helpers ------------------------
		#region Tracking/Helpers
		public static bool IsWithinViewport(Vector3 position)
		{
			if(instance) {
				Vector3 pt = instance.Cam.WorldToViewportPoint(position);
				// Tests only x and y, exclusive of 0 and 1, without the depth check used by
				// IsWithinViewportRect.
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

			// Stopping by name first means a running fade is cut off, and the new one starts from
			// the current greyscale factor, so only one routine writes it at a time.
			StopCoroutine("BlackWhiteEffectRoutine");
			if(toggle) {
				StartCoroutine("BlackWhiteEffectRoutine", true);
			} else {
				StartCoroutine("BlackWhiteEffectRoutine", false);
			}
		}

		private void GetDesiredPosAndRot(out Quaternion rot, out Vector3 pos)
		{
			// Sets the position behind the target along its forward by camDistance and raised by
			// camHeight; a target at the origin facing +z, with distance 6 and height 3, gives
			// (0,3,-6).
			pos = _target.position
				- (_target.forward * BossAvatar.instance.camDistance)
				+ (Vector3.up * BossAvatar.instance.camHeight);

			// Update look up/down camera angle
			float camAngle = 0;

			if(camAngle > 0) {
				// If looking up, lerp _currentCamAngle slowly towards _preferredCamAngle
				camAngle *= _camVerticalCurveUp.Evaluate(Mathf.Clamp01((BossAvatar.instance.camAngle - _currentCamAngle) / BossAvatar.instance.camLookUpAngle)) * BossAvatar.instance.camLookUpAngle;
			} else {
				camAngle *= _camVerticalCurveDown.Evaluate(Mathf.Clamp01((_currentCamAngle - BossAvatar.instance.camAngle) / BossAvatar.instance.camLookDownAngle)) * BossAvatar.instance.camLookDownAngle;
			}
			_currentCamAngle -= camAngle;

			// When camera angle retreat factor. Lerp current cam angle to preferred angle when moving forward
			if(BossAvatar.instance.camVerticalAngleRetreat > 0) {
				float playerVertMoveInput = 0;
				if(HeroController.instance) {
					playerVertMoveInput = HeroController.instance.MoveDirection.y;
				}

				// The Lerp factor scales with vertical move input: retreat 2, deltaTime 0.02 and
				// input 1 move the pitch 4% toward the base angle, while negative input is clamped
				// by Mathf.Lerp to 0 and changes nothing.
				_currentCamAngle = Mathf.Lerp(_currentCamAngle, BossAvatar.instance.camAngle, BossAvatar.instance.camVerticalAngleRetreat * Time.deltaTime * playerVertMoveInput);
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
			// When turning on from disabled, the factor is reset to 0 so the fade starts from full
			// colour.
			if(toggle && _blackWhiteEffect.enabled == false) { _blackWhiteEffect.enabled = true; _blackWhiteEffect.greyscaleFactor = 0; }
			float initialFactor = _blackWhiteEffect.greyscaleFactor;
			float targetFactor = toggle ? 1 : 0;
			float time = 0;
			float fadeTime = 1.2f;
			do {
				_blackWhiteEffect.greyscaleFactor = Mathf.Lerp(initialFactor, targetFactor, time / fadeTime);
				time += Time.deltaTime;
				yield return null;
			} while(time < fadeTime);
			// A fade-out leaves the component disabled; a fade-in leaves it enabled at the last
			// written factor.
			if(!toggle) _blackWhiteEffect.enabled = false;
		} 
	} 
}
