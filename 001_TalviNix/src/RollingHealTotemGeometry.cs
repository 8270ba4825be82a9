/*
 * Visuals of the rolling heal totem, driven by its actor's control events. The totem drops in on
 * spawn and inflates while charging. It also toggles a rolling flag, updates a life bar, and swaps
 * to a death prefab when destroyed. Despawn sets an animator trigger; when the animation raises
 * its "Heal" event, the receiver subscribed in Start runs the queued despawn action and the heal
 * effect.
 */
using System;
using System.Collections;
using UnityEngine;
using TalviNix.Assets;
using TalviNix.Utils;
using Random = UnityEngine.Random;
using TalviNix.Progression;

namespace TalviNix
{
    public class RollingHealTotemGeometry : ActorGeometry
    {   
        [Header("Parameters")]
        public float spawnGravity = -15.0f;
        public float deathTime = 2f;
        public float maxInflationRatio = 1.2f;

        [Header("References")]
        public Animator anim;
        public Transform geometryRoot;
        public Lifebar lifeBar;
        public GameObject deathPrefab;
        public Transform fxPos;
        public Transform inflatableTransform;

        [Header("FX")]
        public GameFx deathFx;
        public GameFx healFx;

        public AnimationCurve inflationCurve;

        private AnimatorEventReceiver _evRec;
        /// <summary>
        /// Actions queued by PlayDespawnAnimation and run on the animator's Heal event.
        /// </summary>
        private Action _OnHealEventAction;


        private float _spawnHeight;

        private GeometryCustomizationHelper_AutoMinion _gch;



        protected override void Start()
        {
            base.Start();
            _evRec = anim.GetComponent<AnimatorEventReceiver>();
            _evRec.OnAnimatorEvent += _OnAnimEvent;
        }

        /// <summary>
        /// Any event other than "Heal" is ignored; the heal effect plays even when no action was
        /// queued.
        /// </summary>
        private void _OnAnimEvent(string evName)
        {
            if (evName.Equals("Heal"))
            {
                if (_OnHealEventAction != null)
                {
                    _OnHealEventAction();
                }   

                healFx.PlayFx();
            }
        }

        #region Methods

        public void PlaySpawnAnimation(float startHeight)
        {
            // The model root starts at startHeight, using this transform's local x and z.
            geometryRoot.localPosition = new Vector3(transform.localPosition.x, startHeight, transform.localPosition.z);
            StartCoroutine(_SpawnRoutine());          
        }

        public void PlayChargeAnimation(float time)
        {
            anim.SetTrigger("BeginCharging");
            StartCoroutine(_InflationRoutine(time));
        }

        public void PlayRollAnimation(bool rolling)
        {
            anim.SetBool("Rolling", rolling);
        }

        public void PlayDeathSequence()
        {
            StartCoroutine(_DeathRoutine());
        }

        public void PlayDespawnAnimation(Action despawnAction = null)
        {
            // Uses +=, so repeated calls queue several actions; a null action adds nothing.
            _OnHealEventAction += despawnAction;
            anim.SetTrigger("Despawn");          
        }

        public void UpdateLifebar(float ratio)
        {
            lifeBar.UpdateLevel(ratio);
        }
      
        /// <summary>
        /// Each frame lerps from the current scale toward maxInflationRatio by t/time. Because the
        /// start point keeps moving, the scale approaches the target faster than linear, and
        /// reaches it once t/time reaches 1.
        /// </summary>
        private IEnumerator _InflationRoutine(float time)
        {
            float t = 0f;

            while(t < time)
            {
                t += Time.deltaTime;
                inflatableTransform.localScale = Vector3.Lerp(inflatableTransform.localScale, Vector3.one * maxInflationRatio, t / time);
                yield return null;
            }

            yield return null;
        }

        private IEnumerator _DeathRoutine()
        {
            deathFx.PlayFx();

            // The geometry is detached from its parent before the live model is hidden and
            // replaced with the death prefab.
            transform.SetParent(null);
            geometryRoot.gameObject.SetActive(false);

            GameObject _deathObject = Instantiate(deathPrefab, transform);
            _gch = _deathObject.GetComponent<GeometryCustomizationHelper_AutoMinion>();

            if(_gch != null)
            {
                // The death prefab takes the owner's customization when it has the helper
                // component.
                _gch.CustomizationOverride(TargetObject.ownerId);
            }

            // Resets the prefab's local transform under this object.
            _deathObject.transform.Defaults();

            yield return new WaitForSeconds(deathTime);
            Destroy(gameObject);
        }

        /// <summary>
        /// Speed grows by |spawnGravity| every frame, not per second: with -15 it is 0, then 15,
        /// then 30 units per second. The drop stops once world height is within 0.1 of zero.
        /// </summary>
        private IEnumerator _SpawnRoutine()
        {
            var dropVelocity = 0f;

            while(Mathf.Abs(geometryRoot.position.y) > 0.1)
            {
                geometryRoot.localPosition = Vector3.MoveTowards(geometryRoot.localPosition, Vector3.zero, dropVelocity * Time.deltaTime);
                dropVelocity += Mathf.Abs(spawnGravity);
                yield return null;
            }
        }

        #endregion
    }
}
