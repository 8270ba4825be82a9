/*
 * Visual part of an avatar: it holds the Animator, relays animator and geometry events to
 * listeners, and gives the game camera a height and position. CreateAndAttachGeometry instantiates
 * the prefab under an avatar, links it back, and registers it as a camera target. Awake subscribes
 * a relay on the animator's AnimatorEventReceiver, and Start adds the overridable handler. The
 * cached list of enabled body renderers feeds the damage flash and the invincibility blink.
 */
using TalviNix.Progression;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix
{
    public class AvatarGeometry : MonoBehaviour, IGameCam
    {
        [Header("Components")]
        public Animator animator;
        public Transform rootBone;

        [Header("Rope Handle")]
        public Transform ropeHandle;

        public virtual GameObject CustomProjectile { get; set; }
        public virtual bool CustomProjectileAssigned { get; protected set; }

        [Header("General Settings")]
        [Range(0.0f, 0.5f)]
        public float walkTransitionTime = 0.15f;
        public float height = 2f;

        [Header("Walk Anim")]
        public bool updateWalkAnimation = true;

        protected Vector2 _currentWalkVelocity = Vector2.zero;
        protected Vector2 _desiredWalkVelocity = Vector2.zero;

        public GeometryCustomizationHelper GeometryCustomization { get; protected set; }

        public Action<int, IEventData> OnGeometryEvent;
        public Action<string> OnAnimatorEvent;

        protected Transform _transform;
        protected AnimatorEventReceiver _animatorEvents;
        protected List<Renderer> _bodyRenderers;

        float IGameCam.Height { get { return this.height; } }
        Vector3 IGameCam.Position { get { return _transform.position; } }

        public Avatar Avatar { get; protected set; }

        /// <summary>
        /// The Avatar back-reference is set here after Instantiate, so it is still null during this
        /// object's Awake. Camera registration is skipped when no GameCamera instance exists.
        /// </summary>
        public static AvatarGeometry CreateAndAttachGeometry(GameObject prefab, Avatar player)
        {
            GameObject geometryGo = Instantiate(prefab);

            AvatarGeometry geometry = geometryGo.GetComponent<AvatarGeometry>();
            geometry.transform.SetParent(player.transform);
            geometry.transform.Defaults(true, true, false);
            geometry.Avatar = player;

            if (GameCamera.instance)
                GameCamera.instance.AddTarget(geometry);

            geometry.GeometryCustomization = geometryGo.GetComponent<GeometryCustomizationHelper>();

            return geometry;
        }

        /// <summary>
        /// The animator must carry an AnimatorEventReceiver, since it is dereferenced without a
        /// check.
        /// </summary>
        protected virtual void Awake()
        {
            _transform = transform;
            _animatorEvents = animator.GetComponent<AnimatorEventReceiver>();
            _animatorEvents.OnAnimatorEvent += OnAnimEvHandler;
        }

        public void OnAnimEvHandler(string evName)
        {
            if (OnAnimatorEvent != null)
                OnAnimatorEvent(evName);
        }

        protected virtual void Start()
        {
            _animatorEvents.OnAnimatorEvent += AnimatorEventHandler;
            if (_bodyRenderers == null)
            {
                RefreshBodyRenderers();
            }
        }

        public virtual void Setup(AvatarConfiguration config)
        {
        }

        public virtual void AnimationEventHandler(int eventId, IEventData data)
        {
            if (OnGeometryEvent != null)
                OnGeometryEvent(eventId, data);
        }

        /// <summary>
        /// Renderers are gathered on first use if Start has not yet run. The flash is skipped when
        /// no Fx manager is present.
        /// </summary>
        public virtual void TakeDamage()
        {
            if (_bodyRenderers == null)
            {
                RefreshBodyRenderers();
            }

            if (GameManagers.Fx)
            {
                GameManagers.Fx.DamageFlashEffect(Avatar.AvatarState.Id, _bodyRenderers);
            }
        }

        /// <summary>
        /// Child mesh, skinned and line renderers are collected. Any that is disabled or inactive
        /// is nulled out, and all nulls are removed in one pass, so later toggling only touches
        /// renderers that were visible at refresh time.
        /// </summary>
        public void RefreshBodyRenderers()
        {
            _bodyRenderers = new List<Renderer>();
            _bodyRenderers.AddRange(GetComponentsInChildren<MeshRenderer>());
            _bodyRenderers.AddRange(GetComponentsInChildren<SkinnedMeshRenderer>());
            _bodyRenderers.AddRange(GetComponentsInChildren<LineRenderer>());

            // Check for disabled renderers, which we will exclude from the list
            for (int index = 0; index < _bodyRenderers.Count; ++index)
            {
                if (!_bodyRenderers[index].enabled || !_bodyRenderers[index].gameObject.activeInHierarchy)
                    _bodyRenderers[index] = null;
            }

            _bodyRenderers.RemoveAll(r => r == null);
            _bodyRenderers.TrimExcess();
        }

        protected virtual void AnimatorEventHandler(string name)
        {
        }

        /// <summary>
        /// The duration scales with how far the weight must move: going from 0.2 to 1.0 with
        /// maxLerpTime 0.1 takes 0.08 seconds, and an unchanged weight skips the loop. The final
        /// SetLayerWeight makes the end value exact despite uneven frame steps.
        /// </summary>
        protected IEnumerator _LerpLayerWeight(string layerName, float targetWeight, float maxLerpTime = 0.1f)
        {
            int layerIndex = animator.GetLayerIndex(layerName);
            float initialWeight = animator.GetLayerWeight(layerIndex);

            float lerpTime = Mathf.Abs(targetWeight - initialWeight) * maxLerpTime;
            float time = 0f;
            while (time < lerpTime)
            {
                float coef = time / lerpTime;
                animator.SetLayerWeight(layerIndex, Mathf.Lerp(initialWeight, targetWeight, coef));
                time += Time.deltaTime;
                yield return null;
            }

            animator.SetLayerWeight(layerIndex, targetWeight);
        }

        /// <summary>
        /// Every body renderer is toggled each 0.1 seconds forever, starting hidden. The caller
        /// must stop the coroutine, and stopping it leaves the renderers in whatever state the last
        /// toggle set.
        /// </summary>
        protected virtual IEnumerator InvincibilityEffect()
        {
            float flashEvery = 0.1f;
            bool visible = false;
            while (true)
            {
                foreach (Renderer r in _bodyRenderers)
                {
                    r.enabled = visible;
                }

                yield return new WaitForSeconds(flashEvery);
                visible = !visible;
            }
        }

        public virtual void OnGeometryChanged(AvatarGeometry oldGeometry, bool silent = false)
        {
        }
    }
}
