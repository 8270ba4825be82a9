/*
 * Drives the visuals and audio of a UFO hazard: a gun that turns smoothly toward a requested yaw,
 * an alien that plays an annoyed animation and sound, and a hatch that opens or closes with sounds
 * and particles. Start launches a coroutine that lasts as long as the object runs it and eases the
 * gun toward the target that UpdateGunRotation sets, so callers only hand over angles. The class
 * also acts as an IGameCam, exposing the gun's position and a height value. Renderers are gathered
 * lazily and only from the alien's hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class UfoAlienGeometry : HazardGeometry, IGameCam
    {
        #region Properties
        float IGameCam.Height => height;

        Vector3 IGameCam.Position => gunParent.position;

        /// <summary>
        /// Built on first access and then cached, so renderers added under alienParent later are
        /// not picked up; renderers outside alienParent are never included.
        /// </summary>
        protected override List<Renderer> AllRenderers 
        {
            get
            {
                if (_allRenderers == null)
                {
                    _allRenderers = new List<Renderer>();
                    _allRenderers.AddRange(alienParent.GetComponentsInChildren<Renderer>());
                }
                return _allRenderers;
            }
        }

        #endregion

        #region Public Fields

        [Header("UFO Gun")]
        public Transform gunParent;
        public float gunRotationLerp = 10f;
        public GameObject gunLaser;
        public Animator gunAnimator;
        public string gunShootTrigger;

        [Header("UFO Alien")]
        public Transform alienParent;
        public Animator alienAnimator;
        public string annoyedParam = "Annoy";
        public AudioSource alienSource;
        public AudioClipList alienAngrySounds;

        [Header("UFO Alien Hatch")]
        public Animator hatchAnimator;
        public string hatchOnParam;
        public string hatchOffParam;
        public AudioSource hatchSource;
        public AudioClipList hatchOnSounds;
        public AudioClipList hatchOffSounds;
        public ParticleSystem hatchOnFx;
        public ParticleSystem hatchOffFx;

        #endregion

        #region Protected Fields

        protected float _lastAnnoyedTime;
        protected Quaternion _desiredGunRotation;

        #endregion

        #region MonoBehaviour Methods

        protected override void Start()
        {
            base.Start();
            StartCoroutine(LerpGunRotation());
        }

        #endregion

        #region Public Methods

        public void Shoot()
        {
            // An unconfigured gun, with no animator or an empty trigger name, simply does nothing
            // when asked to shoot.
            if (gunAnimator && !string.IsNullOrEmpty(gunShootTrigger))
                gunAnimator.SetTrigger(gunShootTrigger);
        }

        public void PlayAnnoyedAnimation()
        {
            if (alienAnimator)
                alienAnimator.SetTrigger(annoyedParam);

            if (alienSource && alienAngrySounds)
                alienAngrySounds.Play(ref alienSource, false);

            // The timestamp is recorded even when the animator and sounds are missing; nothing in
            // this class reads it back.
            _lastAnnoyedTime = Time.time;
        }

        public void UpdateGunRotation(float yRot)
        {
            // Only the yaw is kept. The coroutine eases toward this target, so repeated calls just
            // retarget the gun without restarting anything.
            _desiredGunRotation = Quaternion.Euler(0, yRot, 0);
        }

        public void Vulnerability(bool vulnerable)
        {
            if (hatchAnimator)
                hatchAnimator.SetTrigger(vulnerable ? hatchOffParam : hatchOnParam);

            if (vulnerable)
            {
                if (hatchSource && hatchOffSounds)
                    hatchOffSounds.Play(ref hatchSource, true);

                if (hatchOffFx)
                    hatchOffFx.Play(true);
            } else
            {
                if (hatchSource && hatchOnSounds)
                    hatchOnSounds.Play(ref hatchSource, true);

                if (hatchOnFx)
                    hatchOnFx.Play(true);
            }
        }

        #endregion

        #region Private Methods

        IEnumerator LerpGunRotation()
        {
            // Seeds the target with the current rotation so the gun stays put until the first
            // UpdateGunRotation, instead of swinging toward the identity rotation.
            _desiredGunRotation = gunParent.rotation;
            // The loop never exits on its own; it ends only when the coroutine is stopped with the
            // object.
            while (true)
            {
                if (gunParent.rotation != _desiredGunRotation)
                    gunParent.rotation = Quaternion.Slerp(gunParent.rotation, _desiredGunRotation, gunRotationLerp * Time.deltaTime);

                yield return null;
            }
        }

        #endregion
    }
}
