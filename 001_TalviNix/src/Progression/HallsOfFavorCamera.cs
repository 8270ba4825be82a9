/*
 * A follow camera for the halls scene. Each LateUpdate this transform eases toward a target and
 * turns in yaw, while a height pivot sets an offset and a pitch. The camera looks at that pivot
 * and its local distance is cut short by a sphere cast. Look input from Rewired player 0 gives
 * manual control for a timed window, after which the yaw swings back to face the target.
 * Parameters come from a default profile, or from a weighted average of added overrides that is
 * recomputed whenever the list changes. Two coroutines fade color grading post exposure for a
 * white-out, which LightBlinded reports.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.Rendering.PostProcessing;

namespace TalviNix.Progression
{
	public class HallsOfFavorCamera : MonoBehaviour
	{
        [Header("Camera manual look")]
		public string verticalJoyLook = "UIGlobalVerticalAlt";
        public string horizontalJoyLook = "UIGlobalHorizontalAlt";
		public float joySensitivity = 1f;
		public float mouseSensitivity = 1f;
		public float reAutoAdjustTime = 1f;
        public float maxVertAngle = 80f;
        public float minVertAngle = -60f;

		[Header("TargetTransform")]
		public Transform targetTransform;

        private int _disableControl = 0;

		[Header("References")]
		public Transform heightPivot;
		public Camera myCam;

		[Header("Camera collision")]
		public LayerMask camCollisionMask;
		public Transform overrideLookTransform;

        private float _tOvrWeight = 1f;

        public CameramanProfile defaultProfile;

        [Header("Parameters")]
        public AnimationCurve whiteAnimCurve;
        public float whiteTransitionTime;
        private bool _lightBlinded = false;
        /// <summary>
        /// A counter clamped at zero, so a negative assignment stores 0. While it is above zero,
        /// LateUpdate keeps the manual timer at 0, so only auto-adjust moves the camera.
        /// </summary>
        public int DisableManualControl { get { return _disableControl; } set { _disableControl = Mathf.Max(0, value); } }
        public bool LightBlinded
        {
            // Stays true after the flag is cleared until the fade-out coroutine drives _blindValue
            // back to 0.
            get { return _lightBlinded || _blindValue > 0; }
            set
            {
                // Repeating the current value starts nothing. Each coroutine's loop watches the
                // flag and stops when it flips.
                if (value == _lightBlinded) return;
                _lightBlinded = value;
                if (value) StartCoroutine(BlindingRoutine());
                else StartCoroutine(DeblindgingRoutine());
            }
        }

        /// <summary>
        /// Fraction of the white transition covered, from 0 to 1, written only by the two
        /// coroutines.
        /// </summary>
        private float _blindValue = 0;

        private CameraParameters _activeCamParams;

        /// <summary>
        /// Duplicates are allowed, and a profile added twice counts twice in the average.
        /// </summary>
        private List<CameraProfileOverride> _profileOverrides;

        #region Private camera vars
        private Vector3 _desiredPos;

        private float _desiredYAngle;
        private float _pyXAngle;

        /// <summary>
        /// SmoothDamp velocity state carried between frames. Each one belongs to exactly one
        /// smoothed value, so they must not be shared.
        /// </summary>
        private Vector3 _refVel;
        private Vector3 _refPivotVel;
        private float _refAngleVel;
        private float _refPivotAngleVel;

		private float _camMaxDist;
		private Vector3 _camDistVel;
        #endregion

        private RaycastHit _rayHit;

        /// <summary>
        /// Seconds of manual control left. Any look input resets it to reAutoAdjustTime, and it
        /// counts down once input stops.
        /// </summary>
        private float _manualAdjustTimr = 0;
		private float _yInput;
        private float _xInput;

        private Vector2 _currentMouseInput;

        private Player _player;

		public static HallsOfFavorCamera Instance { get; protected set; }

		void Awake()
		{
			// The most recently awakened instance wins.
			Instance = this;
			if (myCam == null)
				myCam = Camera.main;

            _profileOverrides = new List<CameraProfileOverride>();

            // The list must exist first because RefreshActiveParams reads its Count, and
            // camDistance is only valid after this call.
            RefreshActiveParams();

            _camMaxDist = _activeCamParams.camDistance;
			myCam.transform.localPosition = Vector3.back * _camMaxDist;
		}

        void Start()
        {
            if (targetTransform == null && HallsOfFavorController.Instance != null)
                targetTransform = HallsOfFavorController.Instance.transform;

            _player = ReInput.players.GetPlayer(0);
        }

		void LateUpdate()
		{
			// While paused the camera and its input handling are frozen.
			if (Time.timeScale == 0) return;
			var c = _player.controllers.GetLastActiveController();
			if (c == null) return;
			
			if (c.type == ControllerType.Joystick)
			{
				// Joystick input uses the joy scales, and every other controller type uses the
				// mouse scales. For example, an axis of 0.5 with sensitivity 1 and level 2 adds 1
				// degree of yaw this frame.
				_xInput = _player.GetAxis(horizontalJoyLook) * joySensitivity * PlatformManager.Instance.GameSettings.joySensitivityLevel.Value;
				_yInput = _player.GetAxis(verticalJoyLook) * joySensitivity * PlatformManager.Instance.GameSettings.joySensitivityLevel.Value;
			}
			else
			{
				_xInput = _player.GetAxis(horizontalJoyLook) * mouseSensitivity * PlatformManager.Instance.GameSettings.mouseSensitivityLevel.Value;
				_yInput = _player.GetAxis(verticalJoyLook) * mouseSensitivity * PlatformManager.Instance.GameSettings.mouseSensitivityLevel.Value;
			}

			// The value is negated unless invertVertical is set.
			_yInput *= PlatformManager.Instance.GameSettings.invertVertical.Value ? 1 : -1;

			if (DisableManualControl <= 0)
			{
				// With reAutoAdjustTime 1, manual control lasts one second after the last nonzero
				// input.
				if (_xInput != 0 || _yInput != 0)
				{
					_manualAdjustTimr = reAutoAdjustTime;
				}
				else if (_manualAdjustTimr > 0)
				{
					_manualAdjustTimr -= Time.deltaTime;
				}
			}
			else
			{
				_manualAdjustTimr = 0;
			}

			if (myCam && targetTransform)
			{
				//Pivot pos
				transform.position = Vector3.SmoothDamp(transform.position, targetTransform.transform.position, ref _refVel,
					_activeCamParams.targetFollowTime, _activeCamParams.targetFollowMaxSpeed);

				if (_manualAdjustTimr > 0)
				{
					// Raw input is added once per frame, with no deltaTime scaling.
					_desiredYAngle += _xInput;
				}
				else
				{
					// Compares the direction from the camera to the real target with the direction
					// to this lagging follow point.
					var ideal = Quaternion.LookRotation(targetTransform.position - myCam.transform.position);
					var actual = Quaternion.LookRotation(transform.position - myCam.transform.position);

					// If the lag exceeds the deadzone, the yaw snaps to face the target. Otherwise
					// the current yaw steps at most deadzone degrees toward the previous desired
					// yaw.
					if (Quaternion.Angle(ideal, actual) > _activeCamParams.charAngleDeadzone)
					{
						_desiredYAngle = ideal.eulerAngles.y;
					}
					else
					{
						_desiredYAngle = Mathf.MoveTowardsAngle(transform.eulerAngles.y, _desiredYAngle, _activeCamParams.charAngleDeadzone);
					}

					// Smooths from the current yaw. If a look override exists, the goal is blended
					// toward its yaw by _tOvrWeight, where 1 means fully the override.
					_desiredYAngle = Mathf.SmoothDampAngle(transform.eulerAngles.y, overrideLookTransform != null ? 
						Mathf.LerpAngle(_desiredYAngle, overrideLookTransform.eulerAngles.y, _tOvrWeight) : _desiredYAngle, 
						ref _refAngleVel, _activeCamParams.horizontalRotateTime, _activeCamParams.horizontalRotateMaxSpeed);
				}

				// Only yaw is applied here. Pitch lives on heightPivot.
				transform.rotation = Quaternion.Euler(0, _desiredYAngle, 0);

				//Pivot height
				heightPivot.transform.localPosition = Vector3.SmoothDamp(heightPivot.transform.localPosition, 
						Vector3.up * _activeCamParams.pivotHeight + Vector3.right * _activeCamParams.pivotHorizontalOffset, ref _refPivotVel, _activeCamParams.pivotMoveTime);

				// Pivot angle
				if (_manualAdjustTimr > 0)
				{
					// Reads the pivot's current local pitch, adds input, and clamps it between
					// minVertAngle and maxVertAngle (-60 to 80 by default).
					_pyXAngle = heightPivot.transform.localRotation.eulerAngles.x;
					_pyXAngle = AngleMath.ClampAngle(_pyXAngle + _yInput, minVertAngle, maxVertAngle);
				}
				else
				{
					// Eases toward the profile pitch, blended with the override's x angle by
					// weight. It reuses horizontalRotateMaxSpeed as the speed cap.
					_pyXAngle = Mathf.SmoothDampAngle(heightPivot.localEulerAngles.x, overrideLookTransform != null ? 
						Mathf.LerpAngle(_activeCamParams.pivotXAngle, overrideLookTransform.eulerAngles.x, 
							_tOvrWeight) : _activeCamParams.pivotXAngle, 
						ref _refPivotAngleVel, _activeCamParams.pivotRotateTime, _activeCamParams.horizontalRotateMaxSpeed);
				}
				
				heightPivot.transform.localRotation = Quaternion.Euler(_pyXAngle, 0, 0);

				//Internal camera changes
				myCam.transform.LookAt(heightPivot);

				// Casts a 2.5 radius sphere backward from the pivot. On a hit the camera snaps in
				// at once: with camDistance 6 and a hit 4 away, its local offset is clamped to
				// length 4. With no hit it eases back out over cameraCollisionReturnTime.
				if (Physics.SphereCast(heightPivot.position, 2.5f, -heightPivot.forward, out _rayHit, _activeCamParams.camDistance, camCollisionMask))
				{
					_camMaxDist = Vector3.Distance(heightPivot.position, _rayHit.point);
					myCam.transform.localPosition = Vector3.ClampMagnitude(myCam.transform.localPosition, _camMaxDist);
				}
				else
				{
					_camMaxDist = _activeCamParams.camDistance;
					myCam.transform.localPosition = Vector3.SmoothDamp(myCam.transform.localPosition, Vector3.back * _camMaxDist, ref _camDistVel, _activeCamParams.cameraCollisionReturnTime);
				}
			}
		}

        /// <summary>
        /// Clears the look override and resets its weight to 1 before recomputing. Each averaged
        /// field is the sum of value times weight divided by total weight. For example, camDistance
        /// 4 at weight 1 and 10 at weight 3 gives (4+30)/4 = 8.5.
        /// </summary>
        public void RefreshActiveParams()
        {
            overrideLookTransform = null;
            _tOvrWeight = 1;

            if (_profileOverrides.Count == 0)
            {
                _activeCamParams = defaultProfile.cameraParameters;
                return;
            }

            _activeCamParams = new CameraParameters();
            float totalWeight = 0;

            for (int i = 0; i < _profileOverrides.Count; i++)
            {
                // Entries without a profile add no parameters or weight but can still supply a
                // look override.
                if (_profileOverrides[i].cameramanProfile)
                {
                    _activeCamParams.pivotHeight += _profileOverrides[i].cameramanProfile.cameraParameters.pivotHeight * _profileOverrides[i].weight;
                    _activeCamParams.pivotHorizontalOffset += _profileOverrides[i].cameramanProfile.cameraParameters.pivotHorizontalOffset * _profileOverrides[i].weight;
                    _activeCamParams.pivotXAngle += _profileOverrides[i].cameramanProfile.cameraParameters.pivotXAngle * _profileOverrides[i].weight;

                    _activeCamParams.camDistance += _profileOverrides[i].cameramanProfile.cameraParameters.camDistance * _profileOverrides[i].weight;

                    _activeCamParams.targetFollowTime += _profileOverrides[i].cameramanProfile.cameraParameters.targetFollowTime * _profileOverrides[i].weight;
                    _activeCamParams.targetFollowMaxSpeed += _profileOverrides[i].cameramanProfile.cameraParameters.targetFollowMaxSpeed * _profileOverrides[i].weight;
                    _activeCamParams.horizontalRotateTime += _profileOverrides[i].cameramanProfile.cameraParameters.horizontalRotateTime * _profileOverrides[i].weight;
                    _activeCamParams.horizontalRotateMaxSpeed += _profileOverrides[i].cameramanProfile.cameraParameters.horizontalRotateMaxSpeed * _profileOverrides[i].weight;
                    _activeCamParams.pivotMoveTime += _profileOverrides[i].cameramanProfile.cameraParameters.pivotMoveTime * _profileOverrides[i].weight;
                    _activeCamParams.pivotRotateTime += _profileOverrides[i].cameramanProfile.cameraParameters.pivotRotateTime * _profileOverrides[i].weight;
                    _activeCamParams.cameraCollisionReturnTime += _profileOverrides[i].cameramanProfile.cameraParameters.cameraCollisionReturnTime * _profileOverrides[i].weight;

                    totalWeight += _profileOverrides[i].weight;
                }

                if (_profileOverrides[i].lookRotationOverride != null)
                {
                    // The last entry in the list with a look transform wins, and its weight
                    // becomes the blend factor.
                    overrideLookTransform = _profileOverrides[i].lookRotationOverride;
                    _tOvrWeight = _profileOverrides[i].weight;
                }
            }

            // With only look overrides active, the default profile supplies the parameters.
            if (totalWeight == 0)
            {
                _activeCamParams = defaultProfile.cameraParameters;
                return;
            }

            _activeCamParams.pivotHeight /= totalWeight;
            _activeCamParams.pivotHorizontalOffset /= totalWeight;
            _activeCamParams.pivotXAngle /= totalWeight;

            _activeCamParams.camDistance /= totalWeight;

            _activeCamParams.targetFollowTime /= totalWeight;
            _activeCamParams.targetFollowMaxSpeed /= totalWeight;
            _activeCamParams.horizontalRotateTime /= totalWeight;
            _activeCamParams.horizontalRotateMaxSpeed /= totalWeight;
            _activeCamParams.pivotMoveTime /= totalWeight;
            _activeCamParams.pivotRotateTime /= totalWeight;
            _activeCamParams.cameraCollisionReturnTime /= totalWeight;
        }

        /// <summary>
        /// Takes effect immediately because the parameters are recomputed.
        /// </summary>
        public void AddOverride(CameraProfileOverride ovv)
        {
            _profileOverrides.Add(ovv);
            RefreshActiveParams();
        }

        public void RemoveProfile(CameraProfileOverride ovv)
        {
            // Removes the first equal entry. An entry that is not in the list still triggers a
            // recompute.
            _profileOverrides.Remove(ovv);
            RefreshActiveParams();
        }

        /// <summary>
        /// lerp advances in seconds, so whiteAnimCurve is sampled on a time axis from 0 to
        /// whiteTransitionTime. With a transition time of 2, _blindValue is 0.25 after half a
        /// second. Without a volume or a ColorGrading setting, it jumps straight to 1.
        /// </summary>
        private IEnumerator BlindingRoutine()
        {
            float lerp = 0;
            PostProcessVolume ppv = myCam.GetComponent<PostProcessVolume>();
            if (ppv)
            {
                ColorGrading colorGrade = ppv.profile.GetSetting<ColorGrading>();
                if (colorGrade)
                {
                    while(lerp < whiteTransitionTime && _lightBlinded)
                    {
                        lerp += Time.deltaTime;
                        _blindValue = lerp / whiteTransitionTime;
                        colorGrade.postExposure.value = whiteAnimCurve.Evaluate(lerp);
                        yield return new WaitForEndOfFrame();
                    }
                }
            }

            // Also reached when the flag is cleared mid-fade, so the blend value still ends at 1.
            _blindValue = 1;
        }

        private IEnumerator DeblindgingRoutine()
        {
            // Plays the curve backward from whiteTransitionTime until lerp drops below 0.
            float lerp = whiteTransitionTime;
            PostProcessVolume ppv = myCam.GetComponent<PostProcessVolume>();
            if (ppv)
            {
                ColorGrading colorGrade = ppv.profile.GetSetting<ColorGrading>();
                if (colorGrade)
                    while(lerp >= 0 && !_lightBlinded)
                    {
                        lerp -= Time.deltaTime;
                        _blindValue = lerp / whiteTransitionTime;
                        colorGrade.postExposure.value = whiteAnimCurve.Evaluate(lerp);
                        yield return new WaitForEndOfFrame();
                    }
            }

            _blindValue = 0;
        }

        /// <summary>
        /// Snaps the camera with no smoothing. Physics.SphereCast is given a 0.5 radius here rather
        /// than 2.5, and on a hit the camera is placed straight at the hit distance.
        /// </summary>
        public void Warp(Vector3 position, Quaternion rotation)
        {
            Debug.Log("cam warp " + position);

            transform.position = position;
            // The world rotation is then replaced in local space by the pitch alone, so only the x
            // Euler angle of the given rotation stays on the pivot.
            heightPivot.transform.rotation = rotation;
            myCam.transform.LookAt(heightPivot);
		    var pX = rotation.eulerAngles.x;
            heightPivot.transform.localRotation =  Quaternion.Euler(pX, 0, 0);
            
            if (Physics.SphereCast(heightPivot.position, 0.5f, -heightPivot.forward, out _rayHit, _activeCamParams.camDistance, camCollisionMask))
            {
                _camMaxDist = Vector3.Distance(heightPivot.position, _rayHit.point);
                myCam.transform.localPosition = Vector3.back * _camMaxDist;
            }
            else
            {
                _camMaxDist = _activeCamParams.camDistance;
                myCam.transform.localPosition = _camMaxDist * Vector3.back;
            }
        }
	}
}
