/*
 * Feeds one Rewired player's input into the HeroController on the same object, using the same
 * action binding, filter rules and evade logic as the third-person input. Aiming is where it
 * differs. With a mouse or keyboard, raw look axes move a screen-space fake cursor, and rays from
 * the UI camera through that cursor place a world sprite and set the hero's Heading from the
 * cursor's ground point. With any other controller type, the look axes go straight into Heading
 * and the controller's autoAttackOnLargeHeading is switched on. SetCharacter binds the player and
 * centers the cursor; LateUpdate polls movement and aim each frame.
 */
using System;
using UnityEngine;

namespace TalviNix
{
    public class HeroLocalInput : MonoBehaviour
    {
        [Header("Movement")]
        public string strafeAxis = "Horizontal";
        public string forwardAxis = "Vertical";
        public string lookHorizAxis = "LookHorizontal";
        public string lookVertAxis = "LookVertical";

        [Header("Actions")]
        public string primaryAttack = "PrimaryAttack";
        public string secondaryAttack = "SecondaryAttack";
        public string rageAttack = "SpecialAttack";
        public string evade = "Evade";
        public string autoAim = "AutoAim";
        public string manualAim = "ManualAim";
        public string abilityActivate = "AbilityActivate";
        public bool worldSpaceEvade = true;

        //Input Curves
        [Header("Input Curves")]
        public AnimationCurve lookDeltaCurve;

        public float priAttackAxisThreshold;
        public float secAttackAxisThreshold;
        public float evadeAxisThreshold;

        [Header("Cursor aiming")]
        public Utils.RangeCurve turnSpeed;
        public float cursorConfinementSize = 33f;
        /// <summary>
        /// Screen pixels the fake cursor moves per unit of raw look axis, each frame.
        /// </summary>
        public float mouseSpeed = 0.4f;
        public float cursorHeight = 4.5f;
        [Range(0f, 10f)]
        public float mouseDeltaDeadZone = 5.0f;
        public Transform fakeCursorTransform;
        public SpriteRenderer cursorSprite;
        /// <summary>
        /// Screen-space pixel position of the fake cursor; only x and y are used, and SetCharacter
        /// centers it.
        /// </summary>
        private Vector3 _fakeCursorPosition = Vector3.right;

        private Vector3 _cursorDir = Vector3.zero;

        private Vector3 _acc = Vector3.zero;
        private float _turnSpeed = 240f;
        private float _accSmoothing = 0.1f;

        private Vector3 _moveDir = Vector3.zero;

        private HeroController _controller;

        private Rewired.Player _player;

        private InputFilter _filter;

        /// <summary>
        /// Reused for both raycasts in each mouse aim update: first a plane facing the camera, then
        /// a horizontal one, both through the hero.
        /// </summary>
        private Plane _cursorMovementPlane = new Plane();

        /// <summary>
        /// Setting the filter rebuilds bindings at once, or is applied later by SetCharacter if no
        /// player exists yet.
        /// </summary>
        public InputFilter Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                _SetInputEvents();
            }
        }

        private System.Action _movementUpdate;
        private System.Action _aimUpdate;

        private Vector2 _heading;
        private Vector2 _headingDelta;
        private Vector2 _headingOrigin;

        /// <summary>
        /// Binds the Rewired player for the character's local id and registers its events. It also
        /// centers the cursor on the current resolution, for example 1920x1080 gives (960, 540),
        /// and hides the sprite until a mouse or keyboard aim update shows it.
        /// </summary>
        private void SetCharacter(IPlayerCharacter character)
        {
            int playerId = character.RoomPlayer.Description.localId;

            _player = Rewired.ReInput.players.GetPlayer(playerId);
            _SetInputEvents();

            _fakeCursorPosition = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height) * 0.5f;
            fakeCursorTransform.gameObject.SetActive(false);
        }

        private void _SetInputEvents()
        {
            if (_player == null)
            {
                return;
            }

            // Clearing first stops duplicate callbacks when the filter changes. Resetting
            // controller state keeps a flag from staying set for an action that is no longer
            // bound.
            _player.ClearInputEventDelegates();
            _controller.PrimaryAttack = false;
            _controller.SecondaryAttack = false;
            _controller.AutoAimClosest = false;
            _controller.SpecialAttack = false;
            _controller.RelativeHeading = false;
            _controller.ForwardSpeed = 0;
            _controller.Strafe = 0;
            _controller.Evade = Vector2.zero;
            _controller.AbilityActivation = false;

            if (_filter != null)
            {
                if (_filter.evade) { _player.AddInputEventDelegate(_OnEvade, Rewired.UpdateLoopType.Update, evade); }
                if (_filter.primaryAttack) { _player.AddInputEventDelegate(_OnPrimaryAttack, Rewired.UpdateLoopType.Update, primaryAttack); }
                if (_filter.secondaryAttack) { _player.AddInputEventDelegate(_OnSecondaryAttack, Rewired.UpdateLoopType.Update, secondaryAttack); }
                if (_filter.rageAbility) { _player.AddInputEventDelegate(_OnSpecialAttack, Rewired.UpdateLoopType.Update, rageAttack); }
                if (_filter.classAbility) { _player.AddInputEventDelegate(_OnAbilityActivate, Rewired.UpdateLoopType.Update, abilityActivate); }
                if (_filter.manualAim) { _player.AddInputEventDelegate(_OnManualAim, Rewired.UpdateLoopType.Update, manualAim); }
                if (_filter.autoAim) { _player.AddInputEventDelegate(_OnAutoAimActivate, Rewired.UpdateLoopType.Update, autoAim); }
                // The casts give the conditional one delegate type; otherwise the method group and
                // the lambda have no common type.
                _aimUpdate = _filter.aim ? _UpdateAim : (Action)(() => { });
                _movementUpdate = _filter.movement ? _UpdateMovement : (Action)(() => { });
            }
            else
            {
                // With no filter, every action callback and both poll delegates are enabled.
                _player.AddInputEventDelegate(_OnEvade, Rewired.UpdateLoopType.Update, evade);
                _player.AddInputEventDelegate(_OnPrimaryAttack, Rewired.UpdateLoopType.Update, primaryAttack);
                _player.AddInputEventDelegate(_OnSecondaryAttack, Rewired.UpdateLoopType.Update, secondaryAttack);
                _player.AddInputEventDelegate(_OnSpecialAttack, Rewired.UpdateLoopType.Update, rageAttack);
                _player.AddInputEventDelegate(_OnManualAim, Rewired.UpdateLoopType.Update, manualAim);
                _player.AddInputEventDelegate(_OnAbilityActivate, Rewired.UpdateLoopType.Update, abilityActivate);
                _player.AddInputEventDelegate(_OnAutoAimActivate, Rewired.UpdateLoopType.Update, autoAim);

                _aimUpdate = _UpdateAim;
                _movementUpdate = _UpdateMovement;
            }
        }

        /// <summary>
        /// The press turns on relative heading and stores the mouse's screen position as the
        /// origin; the release turns it off.
        /// </summary>
        private void _OnManualAim(Rewired.InputActionEventData data)
        {
            if (data.GetButtonDown())
            {
                _controller.RelativeHeading = true;
                _headingOrigin = _player.controllers.Mouse.screenPosition;
            }

            if (data.GetButtonUp())
            {
                _controller.RelativeHeading = false;
            }
        }

        /// <summary>
        /// Attack flags follow the held state on each event rather than press or release edges.
        /// </summary>
        private void _OnPrimaryAttack(Rewired.InputActionEventData data)
        {
            _controller.PrimaryAttack = data.GetButton();
        }

        private void _OnSecondaryAttack(Rewired.InputActionEventData data)
        {
            _controller.SecondaryAttack = data.GetButton();
        }

        private void _OnAbilityActivate(Rewired.InputActionEventData data)
        {
            if (data.GetButtonDown())
            {
                _controller.AbilityActivation = true;
            }

            if (data.GetButtonUp())
            {
                _controller.AbilityActivation = false;
            }
        }

        private void _OnAutoAimActivate(Rewired.InputActionEventData data)
        {
            if (data.GetButtonDown())
            {
                _controller.AutoAimClosest = true;
            }

            if (data.GetButtonUp())
            {
                _controller.AutoAimClosest = false;
            }
        }

        private void _OnSpecialAttack(Rewired.InputActionEventData data)
        {
            if (data.GetButtonDown())
            {
                _controller.SpecialAttack = true;
            }

            if (data.GetButtonUp())
            {
                _controller.SpecialAttack = false;
            }
        }

        private void _UpdateMovement()
        {
            _controller.ForwardSpeed = _player.GetAxis(forwardAxis);
            _controller.Strafe = _player.GetAxis(strafeAxis);
        }

        /// <summary>
        /// Chooses cursor aiming or direct stick aiming by the type of the last active controller.
        /// </summary>
        private void _UpdateAim()
        {
            Rewired.Controller controller = _player.controllers.GetLastActiveController();

            // With no active controller, or a disabled hero controller, the cursor is hidden and
            // Heading keeps its last value.
            if (controller == null || (_controller != null && !_controller.enabled))
            {
                fakeCursorTransform.gameObject.SetActive(false);
                return;
            }
            
            if (controller.type == Rewired.ControllerType.Mouse || 
                controller.type == Rewired.ControllerType.Keyboard) //mouse or keyboard
            {
                fakeCursorTransform.gameObject.SetActive(true);
                _controller.autoAttackOnLargeHeading = false;

                Camera cam = VideoManager.Instance.UICamera.Camera;

                _cursorDir.x = _player.GetAxisRaw(lookHorizAxis);
                _cursorDir.y = _player.GetAxisRaw(lookVertAxis);

                // The cursor adds up raw axis deltas and is clamped to the screen resolution.
                // Example: x 960, axis 10 and mouseSpeed 0.4 give 964.
                _fakeCursorPosition.x = Mathf.Clamp(_fakeCursorPosition.x + _cursorDir.x * mouseSpeed, 0f, Screen.currentResolution.width);
                _fakeCursorPosition.y = Mathf.Clamp(_fakeCursorPosition.y + _cursorDir.y * mouseSpeed, 0f, Screen.currentResolution.height);
                
                Ray screenRay = cam.ScreenPointToRay(_fakeCursorPosition);

                // A plane facing the camera through the hero puts the cursor sprite at the hero's
                // depth under the pointer.
                _cursorMovementPlane.SetNormalAndPosition(cam.transform.forward, transform.position);
                float hitDist;
                _cursorMovementPlane.Raycast(screenRay, out hitDist);
                Vector3 hitPos = screenRay.GetPoint(hitDist);
                
                 // Set the position of the fake cursor.
                fakeCursorTransform.position = hitPos;
                
                // Turns the cursor sprite toward the game camera when one exists.
                if(GameCamera.instance) GameCamera.instance.FaceMe(fakeCursorTransform);
                
                // Update heading with normalized player position - cursor position.
                _cursorMovementPlane.SetNormalAndPosition(Vector3.up, transform.position);
                // A second, horizontal plane through the hero gives the pointer's point at the
                // hero's height for the heading.
                _cursorMovementPlane.Raycast(screenRay, out hitDist);
                hitPos = screenRay.GetPoint(hitDist);
                
                // Heading is the normalized XZ of hero minus hit point, so it points from the
                // cursor toward the hero. Example: hero at origin, hit (3,0,4) gives (-0.6,-0.8).
                _controller.Heading = new Vector2(transform.position.x - hitPos.x, transform.position.z - hitPos.z).normalized;
            }
            else
            {
                // Stick aiming hides the cursor and sends the look axes to Heading without cursor
                // projection.
                fakeCursorTransform.gameObject.SetActive(false);
                _controller.autoAttackOnLargeHeading = true;
                _heading.x = _player.GetAxis(lookHorizAxis);
                _heading.y = _player.GetAxis(lookVertAxis);
                _controller.Heading = _heading;
            }
        }

        private void LateUpdate()
        {
            if (_player == null)
            {
                return;
            }

            // Movement is polled before aim on each frame.
            _movementUpdate();
            _aimUpdate();
        }


        private void _OnEvade(Rewired.InputActionEventData data)
        {
            _OnEvade(data.GetButton());
        }

        /// <summary>
        /// While held, evade follows the projected movement if either axis exceeds 0.1 in
        /// magnitude, or else the negated XZ of Direction; release sets it to zero.
        /// </summary>
        private void _OnEvade(bool value)
        {
            if (value)
            {
                if (Mathf.Abs(_controller.ForwardSpeed) > 0.1f || Mathf.Abs(_controller.Strafe) > 0.1f)
                {
                    _controller.Evade = GetProjectedMovementVector();
                }
                else
                {
                    _controller.Evade = -new Vector2(_controller.Direction.x, _controller.Direction.z);
                }
            }
            else
            {
                _controller.Evade = Vector2.zero;
            }
        }

        //Projected player input
        public Vector2 GetProjectedMovementVector()
        {
            // Flattened camera axes keep pitch from shortening the movement vector.
            var camForward = GameCamera.instance.transform.forward.WithY(0).normalized;
            var camRight = GameCamera.instance.transform.right.WithY(0).normalized;

            _moveDir = (camForward * _controller.ForwardSpeed + camRight * _controller.Strafe).normalized;

            // Zero input falls back to the hero's forward.
            if (_moveDir == Vector3.zero)
            {
                _moveDir = _controller.transform.forward;
            }

            if (worldSpaceEvade)
            {
                // Puts world z into y, so the Vector2 result is the XZ direction.
                _moveDir.y = _moveDir.z;
                _moveDir.z = 0;
                return _moveDir;
            }
            else
            {
                float moveFwdDot = Vector3.Dot(_moveDir, _controller.transform.forward);
                float moveRightDot = Vector3.Dot(_moveDir, _controller.transform.right);

                var moveVec = Vector3.zero;

                // Forward or back is chosen only when its dot beats the sideways dot by more than
                // 0.1. Example: 0.6 against 0.55 is not enough, so the result is (1, 0) or (-1, 0)
                // by the sign of the right dot.
                bool switchMoveFwdToRight = Mathf.Abs(moveFwdDot) > Mathf.Abs(moveRightDot) + 0.1f;

                moveVec.x = switchMoveFwdToRight ? 0f : Mathf.Sign(moveRightDot);
                moveVec.y = switchMoveFwdToRight ? Mathf.Sign(moveFwdDot) : 0f;

                return moveVec;

            }
        }
        
        /// <summary>
        /// Caches the controller that all handlers write to and turns off lookAtBoss.
        /// </summary>
        private void Awake()
        {
            _controller = GetComponent<HeroController>();
            _controller.lookAtBoss = false;
        }

        /// <summary>
        /// Removes this component's callbacks from the Rewired player.
        /// </summary>
        private void OnDestroy()
        {
            if (_player != null)
            {
                _player.ClearInputEventDelegates();
            }
        }
    }
}
