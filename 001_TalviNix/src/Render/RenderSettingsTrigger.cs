/*
 * Blends the global fog distances toward local values while a collider with the target tag is
 * inside this trigger, and back toward the values captured in Awake once it leaves. Each enter or
 * exit stops every coroutine on this behaviour before starting a new blend, so one blend runs at a
 * time.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix.Render
{
	public class RenderSettingsTrigger : MonoBehaviour
	{
		public	string		targetTag;
		public	float		lerpTime	= 1f;

		public float		fogStart	= 10f;
		public float		fogEnd		= 100f;
		private float		_globalFogStart;
		private float		_globalFogEnd;

		private void Awake()
		{
			_globalFogStart = RenderSettings.fogStartDistance;
			_globalFogEnd = RenderSettings.fogEndDistance;
		}

		public void OnTriggerEnter(Collider other)
		{
			if (other.CompareTag(targetTag))
			{
				StopAllCoroutines();
				StartCoroutine(_CombineFog(true));
			}
		}

		public void OnTriggerExit(Collider other)
		{
			if (other.CompareTag(targetTag))
			{
				StopAllCoroutines();
				StartCoroutine(_CombineFog(false));
			}
		}

		private IEnumerator _CombineFog(bool direction)
		{
			float fStart, fEnd;

			if (direction)
			{
				fStart 	= fogStart;
				fEnd 	= fogEnd;
			}
			else
			{
				fStart 	= _globalFogStart;
				fEnd 	= _globalFogEnd;
			}
            
			// Combine fog
			float time = 0f;
            
			while (time < lerpTime)
			{
				// Lerps from the current, already moved value, so the blend eases out; with
				// lerpTime 1 and time 0.5, half the remaining gap closes that frame.
				RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, fStart, Mathf.Clamp01(time / lerpTime));
				RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance , fEnd, Mathf.Clamp01(time / lerpTime));

				time += Time.deltaTime;

				yield return null;
			}

			// The loop stops before the fraction reaches 1, so the targets are set exactly here.
			RenderSettings.fogStartDistance = fStart;
			RenderSettings.fogEndDistance = fEnd;
		}
	}
}
