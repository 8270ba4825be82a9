/*
 * Visual part of a guardian totem, used by both totem actor types. It shows the body and the spawn
 * effect. On death it sends the destroy event to its animator receiver, plays the death effect,
 * hides the body and removes itself after destroyTime.
 */
using UnityEngine;

namespace TalviNix
{
    public class CorruptedGuardianTotemGeometry : ActorGeometry
    {
        [Header("References")]
        public Animator anim;
        public Lifebar lifebar;
        public Transform healFxStartPos;
        public GameFx spawnFx;
        public GameFx deathFx;
        public GameObject rootGeo;

        [Header("Parameters")]
        public float destroyTime = 2f;

        public string destroyAnimEvent = "Destroy";

        private AnimatorEventReceiver _evRec;

        #region Runtime

        protected override void Start()
        {
            base.Start();

            _evRec = anim.GetComponent<AnimatorEventReceiver>();
        }

        #endregion

        #region Utilities

        public void PlayDeathFx()
        {
            _evRec.AnimatorEvent(destroyAnimEvent);

            // Detaching keeps this object from being destroyed along with its former parent during
            // the destroyTime window.
            transform.SetParent(null);
            Destroy(gameObject, destroyTime);

            deathFx.PlayFx();
            rootGeo.gameObject.SetActive(false);
        }

        public void PlaySpawnFx()
        {
            spawnFx.PlayFx();
            
            rootGeo.gameObject.SetActive(true);
        }

        #endregion
    }
}
