/*
 * Visuals for a Valhalla minion. On Awake the model is lifted to spawnHeight, and a coroutine
 * drops it to its local origin over spawnFallTime, plays a landing effect and, after the rest of
 * spawnLandAnimTime, a battlecry. A weapon trail is created as a separate object that follows the
 * weapon geometry and is destroyed together with the minion. Animator events fire the ground-hit
 * effect and the trail. Attack phase 1 plays the attack animation and sound, and Die hides the
 * model after a short delay and spawns a death prefab in its place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class ValhallaMinionGeometry : MinionGeometry
    {
        [Header("Spawn")]
        public float spawnHeight = 20f;
        public float spawnFallTime = .2f;
        public float spawnLandAnimTime = .5f;

        [Header("Valhalla Minion Sounds")]
        public AudioClipList battlecrySounds;

        [Header("Geometry")]
        public GameObject weaponGeometry;

        [Header("FX")]
        public GameFx spawnFallFx;
        public GameFx hitGroundFx;
        public GameObject weaponTrailPrefab;

        [Header("Death")]
        public GameObject deathPrefab;

        private WeaponTrail _weaponTrail;

        protected override void Awake()
        {
            base.Awake();

            // The model is lifted before the first frame, so it is never seen standing on the
            // ground before the fall.
            minionGeometry.transform.localPosition = minionGeometry.transform.localPosition.WithY(spawnHeight);
            StartCoroutine(FallRoutine());

            if (weaponTrailPrefab)
            {
                // Instantiated without a parent, which is why OnDestroy must destroy it
                // explicitly.
                GameObject weaponTrail = Instantiate(weaponTrailPrefab);
                weaponTrail.transform.Defaults();
                _weaponTrail = weaponTrail.GetComponent<WeaponTrail>();
                _weaponTrail.target = weaponGeometry.transform;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_weaponTrail)
                Destroy(_weaponTrail.gameObject);
        }

        private IEnumerator FallRoutine()
        {
            Vector3 initialPos = minionGeometry.transform.localPosition;
            float time = 0;
            while (time < spawnFallTime)
            {
                float t = time / spawnFallTime;
                // Lerps to the local origin, so X and Z also end at zero, not only Y.
                minionGeometry.transform.localPosition = Vector3.Lerp(initialPos, Vector3.zero, t);

                time += Time.deltaTime;
                yield return null;
            }

            minionGeometry.transform.localPosition = Vector3.zero;

            if (spawnFallFx)
                spawnFallFx.PlayFx();

            // With the defaults, the battlecry comes 0.5 - 0.2 = 0.3 s after landing.
            yield return new WaitForSeconds(spawnLandAnimTime - spawnFallTime);

            if (attackSoundsSource && battlecrySounds)
                battlecrySounds.Play(ref attackSoundsSource, true);
        }

        public override void Attack(int phase)
        {
            base.Attack(phase);
            // Only phase 1 plays the animation and sound; other phases are handled by the base
            // class alone.
            if (phase == 1)
            {
                minionAnimator.SetTrigger("Attack");

                if (attackSoundsSource && attackSounds)
                    attackSounds.Play(ref attackSoundsSource, attackSoundsOneShot);
            }
        }

        public override void Die()
        {
            base.Die();
            StartCoroutine(DeathRoutine());
        }

        private IEnumerator DeathRoutine()
        {
            // The model disappears 0.25 s after death, which leaves time for the base death
            // handling first.
            yield return new WaitForSeconds(.25f);

            minionGeometry.SetActive(false);
            if (deathPrefab)
            {
                GameObject deathFx = Instantiate(deathPrefab);
                // The death effect is placed at the minion's root transform, not at the lifted
                // model.
                deathFx.transform.position = transform.position;
                deathFx.transform.rotation = transform.rotation;
            }
        }

        protected override void _OnAnimatorEvent(string eventName)
        {
            base._OnAnimatorEvent(eventName);

            switch (eventName)
            {
                case "HitGroundFx":
                    if (hitGroundFx)
                        hitGroundFx.PlayFx();
                    break;

                case "Trail":
                    if (_weaponTrail)
                        _weaponTrail.Play();
                    break;
            }
        }
    }
}
