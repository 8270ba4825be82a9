/*
 * Drives controller rumble for one Rewired player. PlayVibration sets a fixed level on the last
 * active joystick, scaled by the settings vibration level when PlatformManager exists.
 * PlayVibrationCurve queues a curve with its start time, and _VibrationRoutine samples the queue
 * every frame while the component is enabled. The routine takes the strongest current curve value
 * times vibrationIntensity. Until SetCharacter assigns _player, all play calls return early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class InputFeedback: MonoBehaviour
	{
		[Header("Vibration")]
		public float vibrationIntensity = 0.5f;

		Rewired.Player _player;
		Coroutine _vibrationCoroutine;
		/// <summary>
		/// Parallel lists: index i holds a curve and its unscaled start time, so time scale and
		/// pausing do not stretch a curve.
		/// </summary>
		List<AnimationCurve> _vibrationCurves = new List<AnimationCurve>();
		List<float> _vibrationTimes = new List<float>();

		Rewired.Joystick _activeJoystick;

		void Awake()
		{
			_activeJoystick = null;
		}

		void OnEnable()
		{
			_vibrationCoroutine = StartCoroutine(_VibrationRoutine());
		}

		void OnDisable()
		{
			if (_vibrationCoroutine != null)
			{
				StopCoroutine(_vibrationCoroutine);
			}

			StopVibration();
		}

		void SetCharacter(IPlayerCharacter character)
		{
			_player = Rewired.ReInput.players.GetPlayer(character.RoomPlayer.Description.localId);
		}

		public void PlayVibrationCurve(AnimationCurve curve)
		{
			if (_player == null)
			{
				return;
			}

			var controller = _player.controllers.GetLastActiveController();
			if (controller == null)
			{
				return;
			}

			// Curves are queued only while the last active controller is a joystick.
			if (controller.type != Rewired.ControllerType.Joystick)
			{
				return;
			}

			_vibrationCurves.Add(curve);
			_vibrationTimes.Add(Time.unscaledTime);
		}

		public void PlayVibration(float intensity)
		{
			if (_player == null)
			{
				return;
			}

			float vibration = intensity;
			if (PlatformManager.Instance)
			{
				vibration = PlatformManager.Instance.GameSettings.vibrationLevel.Value * intensity;
			}

			var joystick = _player.controllers.GetLastActiveController<Rewired.Joystick>();
			if (joystick == null)
			{
				return;
			}

			var j = joystick;
			if (j != null && j.supportsVibration == true)
			{
				// Switching to another joystick stops the one vibrating before.
				if (_activeJoystick != null && _activeJoystick != j)
				{
					_activeJoystick.StopVibration();
				}

				_activeJoystick = j;
				j.SetVibration(vibration, vibration);
			}
		}

		public void StopVibration()
		{
			// This also drops every queued curve, including ones that have not reached their end
			// yet.
			_vibrationCurves.Clear();
			_vibrationTimes.Clear();

			if (_player == null)
			{
				return;
			}

			if (_activeJoystick == null)
			{
				return;
			}

			_activeJoystick.StopVibration();
		}

		IEnumerator _VibrationRoutine()
		{
			bool isVibrating = false;
			float maxIntensity = 0.0f;

			while (true)
			{
				if (_vibrationCurves.Count == 0)
				{
					yield return null;
					continue;
				}

				maxIntensity = 0.0f;

				// Iterates backwards so RemoveAt keeps the remaining indices valid. The curve is
				// sampled at elapsed time, with the last key's time setting the duration.
				for (int i = _vibrationCurves.Count - 1; i >= 0; i--)
				{
					var dif = Time.unscaledTime - _vibrationTimes[i];
					var maxTime = _vibrationCurves[i].keys[_vibrationCurves[i].length - 1].time;

					if (dif <= maxTime)
					{
						var intensity = _vibrationCurves[i].Evaluate(dif) * vibrationIntensity;

						maxIntensity = Mathf.Max(maxIntensity, intensity);
					}
					else
					{
						_vibrationCurves.RemoveAt(i);
						_vibrationTimes.RemoveAt(i);
						continue;
					}
				}

				// Once every curve samples to zero or expires, the routine calls StopVibration a
				// single time and then waits for new curves.
				if (maxIntensity > 0.0f)
				{
					isVibrating = true;
					PlayVibration(maxIntensity);
				}
				else
				{
					if (isVibrating == true)
					{
						if (maxIntensity == 0.0f || _vibrationCurves.Count == 0)
						{
							isVibrating = false;
							StopVibration();
						}
					}
				}

				yield return null;
			}
		}
	}
}
