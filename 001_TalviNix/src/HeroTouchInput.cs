/*
 * Turns raw touches into movement, turning and button inputs on HeroController: a joystick that
 * appears wherever a finger lands on the left half, a right-half drag that steers, and on-screen
 * buttons for attacks and evade. Start registers _OnCheckJoysticks with InputManager and OnDestroy
 * removes it. Each touch is bound to a role by the finger-id fields. Began claims roles, Moved and
 * Stationary convert finger motion into hero values, and Ended or Canceled release the roles and
 * zero those values. ToggleLeftJoystick fades the joystick group in and out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace TalviNix
{
	public class HeroTouchInput: MonoBehaviour
	{
		/// <summary>
		/// Set in Awake; if several instances wake, the last one replaces the others.
		/// </summary>
		public static HeroTouchInput instance;

		[Header("Input Curves")]
		public AnimationCurve leftJoyCurve;
		public AnimationCurve lookDeltaCurve;
		/// <summary>
		/// Never read by the code.
		/// </summary>
		public Vector2 leftJoyValuesRange = new Vector2(0.0f, 1.0f);
		[Space(20.0f)]

		[Header("Camera")]
		public Camera cam;

		[Header("Left Joystick")]
		public CanvasGroup leftJoyGroup;
		public RectTransform leftJoy;
		public RectTransform leftJoyPad;
		public RectTransform leftJoyCentre;
		public RectTransform leftJoyLimit;

		[Header("Buttons")]
		public RectTransform primaryFireRect;
		public RectTransform secondaryFireRect;
		public RectTransform dashRect;

		[Header("Touch")]
		public float heroInputMaxTouchDelta;
		/// <summary>
		/// Divisor for per-event look drag; Start overwrites this 100 default with
		/// heroInputMaxTouchDelta.
		/// </summary>
		float _lookDeltaMaxDelta = 100.0f;

		Vector2 _leftJoyScreenCentre = Vector2.zero;
		/// <summary>
		/// Each finger-id field holds -1 while its role is free, and Began only assigns a role that
		/// is still free.
		/// </summary>
		int _leftJoyFingerId = -1;
		Vector2 _lookDeltaTempPos = Vector2.zero;
		int _lookDeltaFingerId = -1;
		bool _evade = false;
		int _evadeFingerId = -1;
		bool _primaryAttack = false;
		int _primaryAttackFingerId = -1;

		RectTransform _rectTransform;

		void Awake()
		{
			instance = this;
			_rectTransform = GetComponent<RectTransform>();
		}

		void Start()
		{
			// Needs GameCamera.instance and InputManager.Instance to exist by now; the joystick
			// starts hidden at alpha 0.
			cam = GameCamera.instance.Cam;
			_lookDeltaMaxDelta = heroInputMaxTouchDelta;
			leftJoyGroup.alpha = 0.0f;
			InputManager.Instance.AddListenerTouch(_OnCheckJoysticks);
		}

		void OnDestroy()
		{
			InputManager.Instance.RemoveListenerTouch(_OnCheckJoysticks);
		}

		void _OnHorizontalAxis(float value)
		{
			HeroController.instance.Strafe = value;
		}

		void _OnVerticalAxis(float value)
		{
			HeroController.instance.ForwardSpeed = value;
		}

		void _OnEvade()
		{
			// Evade takes the hero's current Strafe as X and ForwardSpeed as Y.
			HeroController.instance.Evade = Vector2.zero.WithX(HeroController.instance.Strafe).WithY(HeroController.instance.ForwardSpeed);
		}

		void _OnCheckJoysticks(int fingerId, TouchPhase phase, Vector2 position)
		{
			switch (phase)
			{
				case TouchPhase.Began:
					if (primaryFireRect.gameObject.activeSelf && RectTransformUtility.RectangleContainsScreenPoint(primaryFireRect, position, cam))
					{
						// Only the first finger on the primary button owns it, so only that
						// finger's release clears PrimaryAttack.
						if (_primaryAttackFingerId == -1)
						{
							_primaryAttackFingerId = fingerId;

							_primaryAttack = true;
							HeroController.instance.PrimaryAttack = true;
						}
					}
					else if (secondaryFireRect.gameObject.activeSelf && RectTransformUtility.RectangleContainsScreenPoint(secondaryFireRect, position, cam))
					{
						// While the avatar is raging, the secondary button fires SpecialAttack
						// instead of SecondaryAttack.
						if (HeroPlayer.instance && HeroPlayer.instance.avatarState && HeroPlayer.instance.avatarState.IsRaging)
						{
							HeroController.instance.SpecialAttack = true;
						}
						else
						{
							HeroController.instance.SecondaryAttack = true;
						}
					}
					else if (dashRect.gameObject.activeSelf && RectTransformUtility.RectangleContainsScreenPoint(dashRect, position, cam))
					{
						if (_evadeFingerId == -1)
						{
							_evadeFingerId = fingerId;

							_evade = true;
						}
					}
					// Look
					else if (_lookDeltaFingerId == -1 && position.x > (Screen.width / 2.0f))
					{
						_lookDeltaFingerId = fingerId;
						_lookDeltaTempPos = position;
					}

					// Left Joystick
					if (_leftJoyFingerId == -1 && position.x < (Screen.width / 2.0f))
					{
						_leftJoyFingerId = fingerId;
						Vector2 pos = Vector2.zero;

						// Move joystick
						if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, position, cam, out pos))
						{
							leftJoy.localPosition = pos;
						}

						_leftJoyScreenCentre = position;
						leftJoyPad.localPosition = leftJoyCentre.localPosition;

						// Stopping by name first cancels a fade still running, so two fades do not
						// fight over alpha.
						StopCoroutine("ToggleLeftJoystick");
						StartCoroutine("ToggleLeftJoystick", true);
					}
					break;

				case TouchPhase.Moved:
				case TouchPhase.Stationary:
					if (_lookDeltaFingerId == fingerId)
					{
						var delta = position - _lookDeltaTempPos;
						// Horizontal drag since the last event, as a fraction of
						// _lookDeltaMaxDelta clamped to 0..1, goes through lookDeltaCurve with its
						// sign restored. With a max of 100, a -50 px move gives -curve(0.5).
						HeroController.instance.Turn = Mathf.Sign(delta.x) * lookDeltaCurve.Evaluate(Mathf.Clamp01(Mathf.Abs(delta.x) / _lookDeltaMaxDelta)); ;

						_lookDeltaTempPos = position;
					}

					// While evade is held with no joystick finger, any moving touch requests a
					// backward evade.
					if (_leftJoyFingerId == -1 && _evade)
					{
						HeroController.instance.Evade = Vector2.down;
					}

					if (fingerId == _leftJoyFingerId)
					{
						var dir = position - _leftJoyScreenCentre;
						var mag = dir.magnitude;

						// The drag radius is capped at half the limit rect's width. Inside half
						// the centre rect's width, the drag counts as no input.
						var maxRadius = leftJoyLimit.rect.width / 2.0f;
						var deadZone = leftJoyCentre.rect.width / 2.0f;
						if (mag > maxRadius)
						{
							dir = Vector2.ClampMagnitude(dir, maxRadius);
							mag = maxRadius;
						}

						var valuesR = Vector2.zero;
						// InverseLerp is 0 at or below the dead zone, so small drags zero the
						// movement.
						if (Mathf.Clamp01(Mathf.InverseLerp(deadZone, maxRadius, mag)) != 0.0f)
						{
							var nDir = dir.normalized;

							// The angle from straight up runs 0..180. Below 22.5 or above 157.5
							// the result is purely vertical, and between 67.5 and 112.5 it is
							// purely horizontal. Anything else is diagonal at 0.71 per axis, so a
							// drag of (1,1) gives Strafe 0.71 and ForwardSpeed 0.71.
							var angle = Mathf.Acos(Vector2.Dot(nDir, Vector2.up)) * Mathf.Rad2Deg;
							var vSgn = angle < 90.0f ? 1 : -1;
							var hSgn = Mathf.Sign(Vector2.Dot(nDir, Vector2.right));

							var vVal = 0.0f; var hVal = 0.0f;
							if (angle < 180.0f * 0.125f || angle > 180.0f * 0.875f)
							{
								vVal = 1.0f;
								hVal = 0.0f;
							}
							else if (angle < 180.0f * 0.625 && angle > 180.0f * 0.375f)
							{
								vVal = 0.0f;
								hVal = 1.0f;
							}
							else
							{
								vVal = 0.71f;
								hVal = 0.71f;
							}

							HeroController.instance.Strafe = hVal * hSgn;
							HeroController.instance.ForwardSpeed = vVal * vSgn;

							if (_evade)
							{
								// Evade snaps to one axis: vertical within 45 degrees of up or
								// down, otherwise horizontal.
								if (angle < 90.0f * 0.5f || angle > 90.0f * 1.5f)
								{
									HeroController.instance.Evade = new Vector2(0.0f, vSgn);
								}
								else
								{
									HeroController.instance.Evade = new Vector2(hSgn, 0.0f);
								}
							}
						}
						else
						{
							HeroController.instance.Strafe = 0.0f;
							HeroController.instance.ForwardSpeed = 0.0f;
						}

						var pos = Vector2.zero;
						// The pad follows the clamped point, so it never leaves the limit radius.
						if (RectTransformUtility.ScreenPointToLocalPointInRectangle(leftJoy, dir + _leftJoyScreenCentre, cam, out pos))
						{
							leftJoyPad.localPosition = pos;
						}
					}
					break;

				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					// Secondary and special flags clear when any finger lifts, not only the one
					// that pressed.
					if (HeroController.instance.SecondaryAttack)
					{
						HeroController.instance.SecondaryAttack = false;
					}
					if (HeroController.instance.SpecialAttack)
					{
						HeroController.instance.SpecialAttack = false;
					}

					if (_lookDeltaFingerId == fingerId)
					{
						_lookDeltaFingerId = -1;
						HeroController.instance.Turn = 0.0f;
					}

					if (_primaryAttackFingerId == fingerId)
					{
						_primaryAttackFingerId = -1;

						_primaryAttack = false;
						HeroController.instance.PrimaryAttack = false;
					}

					if (_evadeFingerId == fingerId)
					{
						_evadeFingerId = -1;
						_evade = false;
					}

					if (fingerId == _leftJoyFingerId)
					{
						// Releasing the joystick finger stops movement and fades the joystick out.
						_leftJoyFingerId = -1;

						HeroController.instance.ForwardSpeed = 0.0f;
						HeroController.instance.Strafe = 0.0f;

						StopCoroutine("ToggleLeftJoystick");
						StartCoroutine("ToggleLeftJoystick", false);
					}
					break;
			}
		}

		void _OnCheckSwipe(Vector2 startPos, Vector2 direction)
		{
			// Only swipes starting on the left half set Evade, using the swipe direction.
			if (startPos.x < Screen.width / 2.0f)
			{
				HeroController.instance.Evade = direction;
			}
		}

		IEnumerator ToggleLeftJoystick(bool active)
		{
			float initialAlpha = active ? 0.0f : 1.0f;
			float targetAlpha = active ? 1.0f : 0.0f;
			// Fade in takes 0.05 s and fade out 0.2 s.
			float lerpTime = active ? 0.05f : 0.2f;

			float time = 0.0f;
			while (time < lerpTime)
			{
				var factor = time / lerpTime;
				leftJoyGroup.alpha = Mathf.Lerp(initialAlpha, targetAlpha, factor);

				time += Time.deltaTime;
				yield return null;
			}

			// The loop ends before the factor reaches 1, so the final alpha is set directly.
			leftJoyGroup.alpha = (active ? 1.0f : 0.0f);
		}
	}
}
