/*
 * Plays a camera cutscene by handing followAnimator, its first clip's length and blendCurve to
 * GameCamera.Track. This waits for a camera instance and then playbackDelay seconds.
 */
using UnityEngine;
using System.Collections;

namespace TalviNix
{
	public class GameCameraCutscene : MonoBehaviour
	{
		public bool autoPlay;
		public float playbackDelay;
		public Animator followAnimator;
		public AnimationCurve blendCurve;

		void Start()
		{
			// The animator stays off until Track enables it for the duration.
			followAnimator.enabled = false;

			if(autoPlay) {
				Play();
			}
		}

		public void Play()
		{
			if(followAnimator) {
				StartCoroutine(_PlayCutscene());
			}
		}

		public void Stop()
		{
			// Stops only a pending start; once Track has begun, that routine runs on the camera.
			StopAllCoroutines();
			autoPlay = false;
		}

		IEnumerator _PlayCutscene()
		{
			yield return new WaitWhile(() => GameCamera.instance == null);
			yield return new WaitForSeconds(playbackDelay);
			// Duration comes from the first clip only, so the controller needs at least one clip.
			float duration = followAnimator.runtimeAnimatorController.animationClips[0].length;
			GameCamera.instance.Track(followAnimator, duration, blendCurve);
		}
	}
}
