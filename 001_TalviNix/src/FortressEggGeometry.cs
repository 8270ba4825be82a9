/*
 * Grows the egg model from startScale to endScale over the actor's MorphTime and fires the
 * animator's "Fast" trigger once, when progress passes animHpThereshold. Update is overridden
 * empty, so the base per-frame update does not run.
 */
using UnityEngine;

namespace TalviNix
{
    public class FortressEggGeometry : MinionGeometry
    {
        public Transform scalingTransform;
        public float startScale = 0.5f;
        public float endScale = 1f;
        public float animHpThereshold = 0.6f;

        private bool _speedUp;

        protected override void Awake()
        {
            base.Awake();
            scalingTransform.localScale = Vector3.one * startScale;
        }

        protected override void Start()
        {
            base.Start();
            StartCoroutine(_GrowRoutine(((FortressEggActor)TargetObject).MorphTime));
        }

        protected override void Update()
        {

        }

        private System.Collections.IEnumerator _GrowRoutine(float time)
        {
            float t = 0f;
            _speedUp = false;
            while (t < time)
            {
                if (!_speedUp && t / time > animHpThereshold)
                {
                    minionAnimator.SetTrigger("Fast");
                    _speedUp = true;
                }
                yield return null;
                // t is clamped to time, so the last frame lands exactly on endScale and the loop
                // ends. Example: time 10 and threshold 0.6 fire the trigger on the first check
                // after 6 s.
                t = Mathf.Min(t + Time.deltaTime, time);
                scalingTransform.localScale = Vector3.one * Mathf.Lerp(startScale, endScale, t / time);
            }

            yield return null;
        }
    }
}
