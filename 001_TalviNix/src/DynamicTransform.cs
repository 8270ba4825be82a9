/*
 * Animates a transform's local position, rotation or scale toward target vectors using coroutines.
 * Each entry in lerps is a separate animation. PlayLerp takes the current local value as the start
 * and launches PlayLerpRoutine, which eases toward the target frame by frame. Depending on the
 * pattern, the routine then starts a new coroutine for the next leg. Entries flagged playOnStart
 * begin in Start, and the others wait for an outside PlayLerp call.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
	public class DynamicTransform : MonoBehaviour
	{
	    #region Settings
	    public enum LerpCurve
	    {
	        Linear, EaseIn, SmoothStep, SmootherStep
	    }

	    public enum LerpPattern
	    {
	        Once, PingPong, Additive, Repeat
	    }

	    public enum LerpTarget
	    {
	        Position, Rotation, Scale
	    }

	    [System.Serializable]
	    public class LerpSettings
	    {
	        [Header("General")]
	        public LerpTarget lerpTarget;
	        public Vector3 targetVector;
	        public LerpPattern lerpPattern;
	        /// <summary>
	        /// The delay is used only before the first leg, and restTime is the pause between
	        /// chained legs.
	        /// </summary>
	        public float delay;
	        public float restTime;
	        public bool playOnStart = true;

	        [Header("Lerping Options")]
	        public LerpCurve lerpCurve = LerpCurve.SmootherStep;
	        public float lerpTime = 1.0f;
	    }
	    #endregion

	    [Header("Dynamic Transform")]
	    public LerpSettings[] lerps = new LerpSettings[1];

	    [Tooltip("Enable this if you want this transform to lerp on all clients.")]
	    [Header("Network")]
	    public bool sharedNetworkTransform;

	    void Start()
	    {
	        for (int i = 0; i < lerps.Length; i ++)
	        {
	            if (lerps[i].playOnStart)
	            {
	                PlayLerp(i);
	            }
	        }
	    }

	    /// <summary>
	    /// index must be a valid position in lerps. The rotation start is read back as Euler angles
	    /// from the current local rotation, in the engine's normalised form.
	    /// </summary>
	    public void PlayLerp(int index)
	    {
	        LerpSettings settings = lerps[index];
	        switch (settings.lerpTarget)
	        {
	            case LerpTarget.Position:
	                StartCoroutine(PlayLerpRoutine(transform.localPosition, settings.targetVector, settings, true));
	                break;
	            case LerpTarget.Rotation:
	                StartCoroutine(PlayLerpRoutine(transform.localRotation.eulerAngles, settings.targetVector, settings, true));
	                break;
	            case LerpTarget.Scale:
	                StartCoroutine(PlayLerpRoutine(transform.localScale, settings.targetVector, settings, true));
	                break;
	        }
	    }

	    /// <summary>
	    /// tryDelay is true only when called from PlayLerp, so legs chained by the pattern switch
	    /// below skip the delay.
	    /// </summary>
	    private IEnumerator PlayLerpRoutine(Vector3 initialVector, Vector3 targetVector, LerpSettings settings, bool tryDelay = false)
	    {
	        if (tryDelay && settings.delay > 0)
	        {
	            yield return new WaitForSeconds(settings.delay);
	        }

	        float time = 0;
	        // Time is sampled before deltaTime is added, so the first frame applies ratio 0 and a
	        // leg lasts about lerpTime seconds.
	        do
	        {
	            float ratio = time / settings.lerpTime;

	            // Remaps the linear ratio. At 0.5, EaseIn gives sin(pi/4), about 0.707, and
	            // SmoothStep gives 0.5. At 0.25, SmootherStep gives about 0.104. Linear passes
	            // through unchanged.
	            switch (settings.lerpCurve)
	            {
	                case LerpCurve.EaseIn:
	                    ratio = Mathf.Sin(ratio * Mathf.PI * 0.5f);
	                    break;
	                case LerpCurve.SmoothStep:
	                    ratio = ratio * ratio * (3f - 2f * ratio);
	                    break;
	                case LerpCurve.SmootherStep:
	                    ratio = ratio * ratio * ratio * (ratio * (6f * ratio - 15f) + 10f);
	                    break;
	            }

	            switch (settings.lerpTarget)
	            {
	                case LerpTarget.Position:
	                    transform.localPosition = Vector3.Lerp(initialVector, targetVector, ratio);
	                    break;
	                case LerpTarget.Rotation:
	                    transform.localRotation = Quaternion.Lerp(Quaternion.Euler(initialVector), Quaternion.Euler(targetVector), ratio);
	                    break;
	                case LerpTarget.Scale:
	                    transform.localScale = Vector3.Lerp(initialVector, targetVector, ratio);
	                    break;
	            }

	            time += Time.deltaTime;
	            yield return null;
	        }
	        while (time < settings.lerpTime);

	        // Once falls through and ends. The other patterns start a new undelayed coroutine
	        // after the rest, so their chain never ends on its own.
	        switch (settings.lerpPattern)
	        {
	            case LerpPattern.PingPong:
	                if (settings.restTime > 0)
	                {
	                    yield return new WaitForSeconds(settings.restTime);
	                }
	                StartCoroutine(PlayLerpRoutine(targetVector, initialVector, settings, false));
	                break;
	            case LerpPattern.Additive:
	                if (settings.restTime > 0)
	                {
	                    yield return new WaitForSeconds(settings.restTime);
	                }
	                // Additive steps on from the reached target: starting at (0,0,0) with
	                // targetVector (0,1,0), legs end at (0,1,0), then (0,2,0), then (0,3,0).
	                StartCoroutine(PlayLerpRoutine(targetVector, targetVector + settings.targetVector, settings, false));
	                break;
	            case LerpPattern.Repeat:
	                if (settings.restTime > 0)
	                {
	                    yield return new WaitForSeconds(settings.restTime);
	                }
	                // Repeat restarts from the original start, so the transform jumps back there
	                // on the next leg's first frame.
	                StartCoroutine(PlayLerpRoutine(initialVector, targetVector, settings, false));
	                break;
	        }
	    }
	}
}
