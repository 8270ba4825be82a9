/*
 * Presents the healing totem. It shows a lifebar, runs a camera-facing warning sign while a flag
 * is set, plays blast particles, and runs a death sequence that hides the model, spawns a death
 * prefab, and self-destructs. Animator events from the model are forwarded to the owning
 * HealingTotemActor, and the blast and death calls also raise named events on the same event
 * receiver.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class HealingTotemGeometry : ActorGeometry
    {
        [HeaderAttribute("References")]
        public Lifebar lifebar;
        public Animator anim;        
        public ParticleSystem blastFx;
        public GameObject warningSign;
        public Transform bulbFxPos;
        public GameObject deathPrefab;

        const string c_deathEventName = "Destroy";
        const string c_blastEventName = "Heal";

        [HeaderAttribute("Parameters")]
        public float deathFxTime = 3;
        public GameObject geometryRoot;

        private AnimatorEventReceiver _evRec;
        private bool _warningActive;

        protected override void Awake()
        {
            // Warning and blast visuals start hidden before base setup runs.
            warningSign.gameObject.SetActive(false);
            blastFx.gameObject.SetActive(false);
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            _evRec = anim.GetComponent<AnimatorEventReceiver>();
            // The event receiver is fetched in Start, so PlayBlastFx and PlayDeathFx rely on Start
            // having run.
            _evRec.OnAnimatorEvent += OnAnimatorEvent;
        }
        public void PlayWarningSign(bool show)
        {
            if (show)
            {
                // Repeated show requests do not start a second routine; clearing the flag lets the
                // running routine hide the sign.
                if (_warningActive)
                {
                    return;
                }
                _warningActive = true;
                StartCoroutine(_WarningSignRoutine());
            }
            else
            {
                _warningActive = false;
            }
        }
        public void PlayBlastFx(bool active)
        {
            if (active)
            {
                _evRec.AnimatorEvent(c_blastEventName);
                blastFx.gameObject.SetActive(true);
                blastFx.Play(true);
            }
            else
            {
                // Stops emitting but lets live particles finish.
                blastFx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
        public void PlayDeathFx()
        {
            _evRec.AnimatorEvent(c_deathEventName);
            StartCoroutine(_DeathRoutine());
        }
        protected void OnAnimatorEvent(string evName)
        {
            if (_targetObject)
            {
                (_targetObject as HealingTotemActor).OnAnimEvent(evName);
            }
        }
        protected override void Update()
        {
            base.Update();
            // face the warning sign to camera if available
            if (_warningActive && GameCamera.instance)
            {
                GameCamera.instance.FaceMe(warningSign.transform);
            }
        }
        #region Routines
        /// <summary>
        /// Waits one frame, then hides the model, unparents, and plays the death prefab under this
        /// object before destroying it after deathFxTime.
        /// </summary>
        private IEnumerator _DeathRoutine()
        {
            yield return null;

            geometryRoot.SetActive(false);

            transform.SetParent(null);

            Object.Instantiate(deathPrefab, transform).transform.Defaults(true, true, true);

            yield return new WaitForSeconds(deathFxTime);

            Destroy(gameObject);
        }
        private IEnumerator _WarningSignRoutine()
        {
            warningSign.gameObject.SetActive(true);
            // Keeps the sign visible until PlayWarningSign(false) clears the flag.
            while (_warningActive)
            {
                yield return null;
            }
            warningSign.gameObject.SetActive(false);
        }
        #endregion
    }
}
