/*
 * Base camera shared through a static instance. Awake caches the Camera and transform, and
 * LateUpdate sets the local position to the current shake offset. PlayEvent looks up the event's
 * parameters in focusData, then starts a focus coroutine that writes _focusPos and _focusRot, and
 * may enable a StrobeEffect. Other coroutines copy an animator's pose while lowering
 * _trackingStrength, override the zoom speed for a set time, and shake. AddTarget and RemoveTarget
 * do nothing here and are virtual.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TalviNix
{
	public class GameCamera : MonoBehaviour
	{
		/// <summary>
		/// Set by the latest Awake of any GameCamera or subclass; statics such as
		/// IsWithinViewportRect and CameraTarget go through it.
		/// </summary>
		public static GameCamera instance;
		/// <summary>
		/// Searched in order by PlayEvent, so the first entry of a given type wins.
		/// </summary>
		public List<FocusEventData> focusData;
	    public enum GameCameraEvent
		{
			BossUpgrade,
			IntroMatchEnd,
			EnterTheBoss,
			FocusTargetGeneric
	    }

		[Serializable]
		public class FocusEventData
		{
			public GameCameraEvent type;
			public FocusEventParameters config;
		}

		public class FocusTargetData : IEventData
		{
			private static FocusTargetData s_evData;

			public IGameCam target;
			public bool playStrobeEffect;

			/// <summary>
			/// Returns one shared object each time, so every call overwrites the previous target
			/// and flag; PlayEvent reads them as soon as it is called.
			/// </summary>
			public static FocusTargetData Create(IGameCam gameCamTarget, bool playStrobeEffect = false)
			{
				if(s_evData == null) {
					s_evData = new FocusTargetData();
				}

				s_evData.target = gameCamTarget;
				s_evData.playStrobeEffect = playStrobeEffect;

				return s_evData;
			}
		}
		//Temp stuff...
		private bool _fpsDisplay = false;
		private float _fpsDeltaTime = 0.0f;

		protected Camera _camera;
	    public Camera Cam
	    {
	        get { return _camera; }
	    }

		protected Transform _transform;

		// Tracking
		protected bool _isTracking;
		public bool isTracking { get { return _isTracking; } set { _isTracking = value; } }

		protected Vector3 _shakeOffset = Vector3.zero;
		protected Coroutine _shakeCoroutine;

		protected float _zoomSpeedOverride = 0;

		protected bool _blendAnimation = false;
		protected float _trackingStrength = 1;

		public bool FastTracking { get; set; }

		void Update()
		{
			if(_fpsDisplay) {
				// Exponential moving average of frame time with weight 0.1; from 0.02, a 0.03
				// frame gives 0.021.
				_fpsDeltaTime += (Time.deltaTime - _fpsDeltaTime) * 0.1f;
			}
		}

		protected virtual void Awake()
		{
			instance = this;
			_transform = transform;
			_camera = GetComponent<Camera>();
			_isTracking = true;

			if(VideoManager.Instance) {
				VideoManager.Instance.GameCamera = this;
			}
		}

		protected virtual void LateUpdate()
		{
			Vector3 pos = Vector3.zero;
			VectorMath.V3Add(pos, _shakeOffset, out pos);
			// Resets to the parent's origin plus the shake each frame, so any other local offset
			// is lost.
			_transform.localPosition = pos;
		}

		// -- Functionality -------------------------------------
		#region static Tracking/Helpers
		public static bool IsWithinViewportRect(Vector3 position, float xMin = 0, float yMin = 0, float xMax = 1, float yMax = 1)
		{
			if(instance) {
				Vector3 pt = instance.Cam.WorldToViewportPoint(position);
				// z > 0 rejects points behind the camera, whose projected x and y can still fall
				// inside the rectangle; all bounds are exclusive.
				if(pt.z > 0) {
					if(pt.x < xMax && pt.y < yMax && pt.x > xMin && pt.y > yMin) {
						return true;
					}
				}
			}
			return false;
		}
		#endregion // static Tracking/Helpers

		public virtual void AddTarget(IGameCam target)
		{
		}

		public virtual void RemoveTarget(IGameCam target)
		{
		}

		public void PlayEvent(GameCameraEvent type, IEventData data = null)
		{
			// config stays null when no entry matches; the focus is then skipped, but the upgrade
			// and match-end events still strobe.
			FocusEventParameters config = null;
			for(int i = 0; i < focusData.Count; i++) {
				if(type == focusData[i].type) {
					config = focusData[i].config;
					break;
				}
			}

			switch(type) {
				case GameCameraEvent.FocusTargetGeneric: {
					FocusTargetData focusTargetData = data as FocusTargetData;
					if(focusTargetData == null || config == null) {
						break;
					}
					StartCoroutine(_FocusTarget(focusTargetData.target, config));
					if(focusTargetData.playStrobeEffect) {
						var strobeEffect = GetComponent<StrobeEffect>();
						if(strobeEffect) {
							strobeEffect.strobeOnEnable = true;
							strobeEffect.enabled = true;
						}
					}
					break;
				}
				case GameCameraEvent.EnterTheBoss: {
					if(config != null && BossAvatar.instance) {
						StartCoroutine(_FocusTarget(BossAvatar.instance.Geometry, config));
					}
					break;
				}
				case GameCameraEvent.BossUpgrade:
				case GameCameraEvent.IntroMatchEnd: {
					if(config != null && BossAvatar.instance) {
						StartCoroutine(_FocusTarget(BossAvatar.instance.Geometry, config));
					}
					var strobeEffect = GetComponent<StrobeEffect>();
					if(strobeEffect) {
						strobeEffect.strobeOnEnable = true;
						strobeEffect.enabled = true;
					}
					break;
				}
			}
		}

		protected bool _focusing = false;
		protected Vector3 _focusPos;
		protected Quaternion _focusRot;

		protected virtual IEnumerator _FocusTarget(IGameCam target, FocusEventParameters data)
		{
			_focusing = true;
			// The aim point is the target position raised by half its Height.
			Vector3 targetPos = target.Position + new Vector3().WithY(target.Height / 2f);

			Vector3 initialPos = _transform.position;
			// LerpUnclamped with zoomDistance as the factor: 0 stays at the raised start, 1 lands
			// on the aim point, and above 1 overshoots it. For example, 0.5 from (0,10,0) toward
			// (0,0,10) gives (0,5,5).
			Vector3 finalPos = Vector3.LerpUnclamped(initialPos + Vector3.up * data.extraTargetHeight, targetPos, data.zoomDistance);
			Quaternion initialRot = _transform.rotation;
			// Looks from the starting position, not from finalPos, toward the aim point.
			Quaternion finalRot = Quaternion.LookRotation(targetPos - _transform.position);

			float time = 0;
			// If data.time is zero or less, the loop never runs and only _focusing changes.
			while(time < data.time) {
				float t = time / data.time;
				_focusPos = Vector3.Lerp(initialPos, finalPos, data.zoomCurve.Evaluate(t));
				_focusRot = Quaternion.Slerp(initialRot, finalRot, data.focusCurve.Evaluate(t));

				time += Time.deltaTime;
				yield return null;
			}

			// With doNotRecoverAutomatically set, _focusing stays true until other code clears it.
			if(!data.doNotRecoverAutomatically) {
				_focusing = false;
			}
		}

		public void Track(Animator targetAnimator, float time, AnimationCurve blendCurve)
		{
			StartCoroutine(_Track(targetAnimator, time, blendCurve));
		}

		IEnumerator _Track(Animator targetAnimator, float time, AnimationCurve blendCurve)
		{
			var animatorTransform = targetAnimator.transform;
			targetAnimator.enabled = true;
			_blendAnimation = true;

			float startTime = Time.time;
			float t = 0;
			do {
				_transform.position = animatorTransform.position;
				_transform.rotation = animatorTransform.rotation;

				t = (Time.time - startTime) / time;
				// For time 4 and a linear 0-to-1 curve, strength is 0.5 at two seconds; the loop
				// runs one more frame after t passes 1.
				_trackingStrength = Mathf.Clamp01(1 - blendCurve.Evaluate(t));

				yield return new WaitForEndOfFrame();
			} while(t <= 1);

			_blendAnimation = false;
			// The animator runs only while tracking, so the cutscene plays from each Track call.
			targetAnimator.enabled = false;
		}

		public virtual void FaceMe(Transform tr)
		{
			tr.forward = -_transform.forward;
		}

		public void FaceMe(Transform tr, float xAxis = 1, float yAxis = 1, float zAxis = 1)
		{
			tr.forward = new Vector3(-_transform.forward.x * xAxis, -_transform.forward.y * yAxis, -_transform.forward.z * zAxis);
		}

		public void SetZoomSpeed(float speed, float time)
		{
			StartCoroutine(_SetZoomSpeed(speed, time));
		}

		IEnumerator _SetZoomSpeed(float speed, float time)
		{
			// Each call resets the override to 0 when its own wait ends, even if a later call is
			// still waiting.
			_zoomSpeedOverride = speed;

			yield return new WaitForSeconds(time);

			_zoomSpeedOverride = 0;
		}

		public void Shake(AnimationCurve curve)
		{
			// Only one shake runs at a time because each writes _shakeOffset; the new one
			// overwrites the stopped one's offset on its first frame.
			if(_shakeCoroutine != null) {
				StopCoroutine(_shakeCoroutine);
				_shakeCoroutine = null;
			}
			_shakeCoroutine = StartCoroutine(_Shake(curve));
		}

		IEnumerator _Shake(AnimationCurve curve)
		{
			// Duration is the curve's key span; t runs from 0 to 1 and is mapped back onto the
			// keys' times. Needs at least one key.
			float time = curve.keys[curve.length - 1].time - curve.keys[0].time;
			float startTime = Time.time;
			float t = 0;
			do {
				t = (Time.time - startTime) / time;

				float v = curve.Evaluate(curve.keys[0].time + t * time);
				// A fresh random direction each frame, scaled by the curve value, so the curve
				// sets the amplitude over time.
				_shakeOffset =  UnityEngine.Random.onUnitSphere * v;

				yield return null;
			} while(t < 1);
			_shakeOffset = Vector3.zero;
			_shakeCoroutine = null;
		}

		// Just necesary if the fpsDisplay is set to true... 
		void OnGUI()
		{
			if(_fpsDisplay) {

				var w = Screen.width;
				var h = Screen.height;

				var style = new GUIStyle();

				var width = 200;
				// Integer maths: a 1080-pixel screen gives a 21-pixel font.
				var fontSize = h * 2 / 100;

				var rect = new Rect(w - width, h - fontSize - 5, width, fontSize);
				style.alignment = TextAnchor.UpperLeft;
				style.fontSize = fontSize;
				style.normal.textColor = new Color(1.0f, 1.0f, 0.0f, 1.0f);
				float msec = _fpsDeltaTime * 1000.0f;
				float fps = 1.0f / _fpsDeltaTime;
				string text = System.String.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
				GUI.Label(rect, text, style);
			}
		}
	}
}
