/*
 * Moves the hero around the halls scene. Awake publishes the static Instance and builds the hero
 * geometry. Each Update turns Rewired axes, or WASD when no Rewired player exists, into
 * camera-relative movement through the CharacterController and feeds the input strength to the
 * Animator. ControllerActive gates all input: it is false while the halls menu is paused or its
 * flag is cleared, and TakeLookAt clears the flag while the geometry turns and slides toward a
 * target. Warp resets the geometry's offset and moves the root.
 */
using TalviNix.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TalviNix.Progression
{
    public class HallsOfFavorController : MonoBehaviour
    {
        public static HallsOfFavorController Instance { get; protected set; }

        /// <summary>
        /// Within this class only TakeLookAt and LookAtRoutine write it, both to false.
        /// </summary>
        private bool _ctrlActive = true;
        public bool ControllerActive
        {
            get
            {
                // A paused menu blocks input whatever the flag says.
                return _ctrlActive && !HallsOfValhallaMenu.IsPaused;
            }
            set
            {
                _ctrlActive = value;
            }
        }

        #region Public Attributes

        [Header("Input Axis")]
        public string forwardAxis = "Horizontal";
        public string strafeAxis = "Vertical";

        /// <summary>
        /// Geometry the controller animates; Warp and LookAtRoutine move it relative to the root.
        /// </summary>
        public GameObject HeroGeo { get; protected set; }

        [Header("Parameters")]
        public float maxRunSpeed = 12f;
        public float runAcc = 12f;
        public float stopAcc = 12f;
        public float geoLerpSmoothing = 0.3f;
        public float ascensionTime = 3f;

        [Header("References")]
        public CharacterController characterController;

        /// <summary>
        /// Used when no ProgressionManager instance exists, and as fallback when no simple geometry
        /// is found; destroyed once fresh geometry replaces it.
        /// </summary>
        public GameObject overrideGeo;
        #endregion Public Attributes

        #region Private Attributes

        float _currSpeed;
        Rewired.Player _player;
        Vector2 _inputVector;
        Coroutine _lookAtRoutine;

        GeometryCustomizationHelper _customizationHelper;

        AnimatorEventReceiver _eventReceiver;
        Animator _heroAnimator;

        #endregion Private Attributes

        #region Private Functions
        void Awake()
        {
            Instance = this;
            RefreshAll();
        }

        void Start()
        {
            InputManager.Instance.SetupSinglePlayerInput();

            // Only player 0 is read; with no Rewired players _player stays null and Update falls
            // back to the keyboard.
            if (Rewired.ReInput.players != null && Rewired.ReInput.players.allPlayerCount > 0)
            {
                _player = Rewired.ReInput.players.GetPlayer(0);
            }
        }

        void Update()
        {
            // Reset each frame, so an inactive controller reads as no input and the hero
            // decelerates at stopAcc.
            _inputVector = Vector2.zero;
            if (ControllerActive)
            {
                if (_player != null)
                {
                    _inputVector.x = _player.GetAxis(forwardAxis);
                    _inputVector.y = _player.GetAxis(strafeAxis);
                }
                else if (_inputVector == Vector2.zero)
                {
                    // Opposite keys cancel: A and D together give 0.
                    _inputVector.x = (UnityEngine.Input.GetKey(KeyCode.A) ? -1 : 0) + (UnityEngine.Input.GetKey(KeyCode.D) ? 1 : 0);
                    _inputVector.y = (UnityEngine.Input.GetKey(KeyCode.S) ? -1 : 0) + (UnityEngine.Input.GetKey(KeyCode.W) ? 1 : 0);
                }
            }

            var camForward = transform.forward;
            var camRight = transform.right;

            if (HallsOfFavorCamera.Instance)
            {
                // Flattened and renormalised so camera pitch does not shrink or tilt horizontal
                // movement.
                camForward = HallsOfFavorCamera.Instance.transform.forward.WithY(0f).normalized;
                camRight = HallsOfFavorCamera.Instance.transform.right.WithY(0f).normalized;
            }

            // Inputs under 0.2 are a dead zone. Longer inputs are capped at length 1: W and D
            // together give (1, 1), length about 1.41, which becomes about (0.71, 0.71).
            if (_inputVector.magnitude >= 0.2)
            {
                _inputVector = _inputVector.normalized * Mathf.Clamp01(_inputVector.magnitude);
                // With the defaults, maxRunSpeed 12 and runAcc 12, full speed is reached after one
                // second of held input, and with stopAcc 12 stopping also takes one second.
                _currSpeed = Mathf.MoveTowards(_currSpeed, maxRunSpeed, runAcc * Time.deltaTime);
            }
            else
            {
                _inputVector = Vector3.zero;
                _currSpeed = Mathf.MoveTowards(_currSpeed, 0, stopAcc * Time.deltaTime);
            }
            // SimpleMove ignores the y component and applies gravity itself.
            var desiredMove = ((camForward * _inputVector.y) * _currSpeed) + ((camRight * _inputVector.x)* _currSpeed) + Vector3.up * characterController.velocity.y;

            characterController.SimpleMove(desiredMove);

            if (_heroAnimator)
            {
                // The float is input strength from 0 to 1, not _currSpeed, so the animation reacts
                // before the speed has ramped up.
                _heroAnimator.SetFloat("MoveSpeed", _inputVector.magnitude);
            }

            if (_inputVector != Vector2.zero)
            {
                // Turns the root, not HeroGeo, toward the horizontal move direction; at
                // geoLerpSmoothing 0.3 and 60 frames per second each frame covers only 0.005 of
                // the remaining angle.
                transform.rotation = Quaternion.Slerp(
                    transform.rotation,
                    Quaternion.LookRotation(desiredMove.WithY(0), Vector3.up),
                    geoLerpSmoothing * Time.deltaTime);
            }
        }
        #endregion Private Functions

        #region Public Functions
        public void Ascend()
        {
            if (_heroAnimator)
            {
                _heroAnimator.SetTrigger("Ascend");
            }
        }

        public void Descend()
        {
            if (_heroAnimator)
            {
                _heroAnimator.SetTrigger("Descend");
            }
        }

        /// <summary>
        /// Builds fresh geometry unless an overrideGeo is set and no ProgressionManager instance
        /// exists.
        /// </summary>
        public void RefreshAll()
        {
            if (overrideGeo == null || ProgressionManager.Instance != null)
            {
                var vikingPedestalObj = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.HERO, ProgressionManager.CurrentAvatarType).GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, ProgressionManager.GetCurrentConfig(PlayerFaction.HERO, ProgressionManager.CurrentAvatarType));
                if (vikingPedestalObj)
                {
                    HeroGeo = Instantiate(vikingPedestalObj);
                    HeroGeo.transform.SetParent(transform);
                    HeroGeo.transform.localPosition = Vector3.zero;

                    if (overrideGeo)
                    {
                        Destroy(overrideGeo);
                    }
                }
                else
                {
                    Debug.LogError(PlayerFaction.HERO.ToString() + ProgressionManager.CurrentAvatarType.ToString() + " has no simple geometry");
                    HeroGeo = overrideGeo;
                }
            }
            else
            {
                HeroGeo = overrideGeo;
            }

            // These lookups use HeroGeo, which is the overrideGeo when no simple geometry was
            // found.
            _customizationHelper = HeroGeo.GetComponentInChildren<GeometryCustomizationHelper>();
            _heroAnimator = HeroGeo.GetComponentInChildren<Animator>();
            // Left null when the geometry has no Animator.
            _eventReceiver = _heroAnimator ? _heroAnimator.GetComponentInChildren<AnimatorEventReceiver>() : null;

            if (_eventReceiver && _eventReceiver.OnAnimatorEvent != null)
            {
                // Sends "Initialise" through the geometry's own receiver.
                _eventReceiver.OnAnimatorEvent("Initialise");
            }

            if (_heroAnimator)
            {
                _heroAnimator.SetBool("HasWeapon", false);
            }

            if (HeroGeo)
            {
                // Placed half the controller height below the root; a height of 2 puts it at local
                // y -1.
                HeroGeo.transform.localPosition = Vector3.down * characterController.height * 0.5f;
                HeroGeo.transform.localRotation = Quaternion.Euler(Vector3.zero);
                HeroGeo.gameObject.SetActive(true);
            }

            if (_customizationHelper)
            {
                _customizationHelper.RefreshLook(PlayerFaction.HERO, ProgressionManager.CurrentAvatarType);
            }
        }

        /// <summary>
        /// The parameter shadows the component's own transform. A null target only stops a running
        /// look-at and leaves ControllerActive as it is; otherwise the geometry slides toward the
        /// target's own position.
        /// </summary>
        public void TakeLookAt(Transform transform)
        {
            if (transform == null)
            {
                if (_lookAtRoutine != null)
                {
                    StopCoroutine(_lookAtRoutine);
                }
            }
            else
            {
                ControllerActive = false;
                if (_lookAtRoutine != null)
                {
                    StopCoroutine(_lookAtRoutine);
                }

                _lookAtRoutine = StartCoroutine(LookAtRoutine(transform, ascensionTime, transform.position));
            }
        }

        /// <summary>
        /// Same as the one-argument overload but slides toward targetPos; GodDoor passes the door
        /// and teleportDesiredOrigin's position.
        /// </summary>
        public void TakeLookAt(Transform transform, Vector3 targetPos)
        {
            if (transform == null)
            {
                if (_lookAtRoutine != null)
                {
                    StopCoroutine(_lookAtRoutine);
                }
            }
            else
            {
                ControllerActive = false;
                if (_lookAtRoutine != null)
                {
                    StopCoroutine(_lookAtRoutine);
                }

                _lookAtRoutine = StartCoroutine(LookAtRoutine(transform, ascensionTime, targetPos));
            }
        }

        /// <summary>
        /// Runs until t exceeds time or something re-enables the controller. Both callers pass
        /// ascensionTime, so the blend factor is t divided by ascensionTime squared: with 3 s, at t
        /// = 1.5 each frame moves 1.5 / 9, about 0.17, of the remaining way.
        /// </summary>
        IEnumerator LookAtRoutine(Transform transToLookAt, float time, Vector3 targetPos)
        {
            ControllerActive = false;
            // Waits one frame before the first step.
            yield return null;
            var t = 0f;

            while (t <= time && !ControllerActive)
            {
                t += Time.deltaTime;
                if (HeroGeo)
                {
                    var desirerLookRotation = Quaternion.LookRotation(transToLookAt.position - HeroGeo.transform.position, Vector3.up);
                    HeroGeo.transform.rotation = Quaternion.Slerp(HeroGeo.transform.rotation, desirerLookRotation, t / time * 1f / ascensionTime);
                    HeroGeo.transform.position = Vector3.Lerp(HeroGeo.transform.position, targetPos, t / time * 1f / ascensionTime);
                }
                yield return new WaitForEndOfFrame();
            }
            // Rotation snaps back to the root's facing at the end; the moved position is kept.
            HeroGeo.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }

        /// <summary>
        /// Undoes any look-at offset on the geometry before moving the root.
        /// </summary>
        public void Warp(Vector3 position, Quaternion rotation)
        {
            HeroGeo.transform.localPosition = Vector3.down * characterController.height * 0.5f;
            HeroGeo.transform.localRotation = Quaternion.Euler(Vector3.zero);
            transform.position = position;
            transform.rotation = rotation;
        }
        #endregion Public Functions
    }
}
