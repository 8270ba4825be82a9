/*
 * Turns one local Rewired player's actions and axes into state on the HeroController on the same
 * GameObject. SetCharacter looks up the player from the character's local id and registers
 * per-action callbacks that copy button presses onto controller flags. Once a player is set,
 * Update polls the movement and look axes every frame. Manual aim records the mouse screen
 * position on press, and later aim updates measure the cursor's travel from that point. Evade
 * reads the movement already written to the controller and turns it, through the game camera's
 * flattened axes, into either a ground-plane direction or a snapped local one.
 */
using System;
using Rewired;
using UnityEngine;

namespace TalviNix
{
  public class BossLocalInput : MonoBehaviour
  {
    [Header("Movement")] 
    public string strafeAxis = "Horizontal";
    public string forwardAxis = "Vertical";
    public string lookHorizAxis = "LookHorizontal";
    public string lookVertAxis = "LookVertical";

    [Header("Actions")] 
    public string primaryAttack = "PrimaryAttack";
    public string rageAttack = "SpecialAttack";
    public string evade = "Evade";
    public string autoAim = "AutoAim";
    public string manualAim = "ManualAim";
    public string abilityActivate = "AbilityActivate";    
    public bool worldSpaceEvade = true;

    [Range(0f, 10f)]
    public float mouseDeltaDeadZone = 5f;
    [Header("Input Curves")]
    public AnimationCurve lookDeltaCurve;

    public float priAttackAxisThreshold;
    public float secAttackAxisThreshold;
    public float evadeAxisThreshold;

    private HeroController _controller;
    private Player _player;
    private Vector2 _heading = Vector2.zero;
    private Vector2 _headingDelta = Vector2.zero;
    private Vector2 _headingOrigin = Vector2.zero;
    private Vector3 _moveDir = Vector3.zero;

    void SetCharacter(IPlayerCharacter character)
    {
      // The Rewired player is chosen by the room player's local id. Every callback is registered
      // for the Update loop and keyed by the action names set in the inspector.
      _player = ReInput.players.GetPlayer(character.RoomPlayer.Description.localId);
      _player.AddInputEventDelegate(_OnEvade, UpdateLoopType.Update, evade);
      _player.AddInputEventDelegate(_OnPrimaryAttack, UpdateLoopType.Update, primaryAttack);
      _player.AddInputEventDelegate(_OnSpecialAttack, UpdateLoopType.Update, rageAttack);
      _player.AddInputEventDelegate(_OnManualAim, UpdateLoopType.Update, manualAim);
      _player.AddInputEventDelegate(_OnAbilityActivate, UpdateLoopType.Update, abilityActivate);
      _player.AddInputEventDelegate(_OnAutoAimActivate, UpdateLoopType.Update, autoAim);
    }

    void _OnManualAim(InputActionEventData data)
    {
      if (data.GetButtonDown())
      {
        _controller.RelativeHeading = true;
        // This is the origin for mouse-relative aiming, and _UpdateAim measures the cursor's
        // offset from it. Until the first press it stays at (0,0).
        _headingOrigin = _player.controllers.Mouse.screenPosition;
      }

      if (data.GetButtonUp())
      {
        _controller.RelativeHeading = false;
      }
    }

    void _OnPrimaryAttack(bool value)
    {
      _controller.PrimaryAttack = value;
    }

    void _OnPrimaryAttack(InputActionEventData data)
    {
      _controller.PrimaryAttack = data.GetButton();
    }

    void _OnAbilityActivate(InputActionEventData data)
    {
      if (data.GetButtonDown())
      {
        _controller.SecondaryAttack = true;
      }

      if (data.GetButtonUp())
      {
        _controller.SecondaryAttack = false;
      }
    }

    void _OnAutoAimActivate(InputActionEventData data)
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

    void _OnSpecialAttack(InputActionEventData data)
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
    
    void _UpdateMovement()
    {
      _controller.ForwardSpeed = _player.GetAxis(forwardAxis);
      _controller.Strafe = _player.GetAxis(strafeAxis);
    }

    void _UpdateAim()
    {
      _heading.x = _player.GetAxis(lookHorizAxis);
      _heading.y = _player.GetAxis(lookVertAxis);
      _headingDelta = _heading;

      var mouse = _player.controllers.GetLastActiveController();
      // When the mouse was the last device used, the stick heading is dropped and the delta
      // becomes the cursor's offset from _headingOrigin. It is passed on as a unit vector only
      // when longer than mouseDeltaDeadZone. With the default of 5, an offset of (3,4) has length
      // 5 and gives zero, while (6,8) gives (0.6,0.8).
      if (mouse != null && mouse.type == ControllerType.Mouse)
      {
        _heading = Vector2.zero;
        _headingDelta = _player.controllers.Mouse.screenPosition - _headingOrigin;
        _controller.RelativeHeadingDelta = _headingDelta.magnitude > mouseDeltaDeadZone ? _headingDelta.normalized : Vector2.zero;
      }

      _controller.Heading = _heading;
    }

    void _OnEvade(InputActionEventData data)
    {
      _OnEvade(data.GetButton());
    }

    void _OnEvade(bool value)
    {
      if (!value) return;
      // Evade only fires when either movement value, as last written to the controller by
      // _UpdateMovement, exceeds 0.1 in magnitude.
      if (Mathf.Abs(_controller.ForwardSpeed) > 0.1f || Mathf.Abs(_controller.Strafe) > 0.1f)
      {
        var a = Vector3.zero;
        var b = Vector3.zero;
        
        // Camera forward and right are flattened onto the ground plane and renormalised, so a
        // pitched camera doesn't shorten or tilt the evade direction.
        a = GameCamera.instance.transform.forward.WithY(0).normalized;
        b = GameCamera.instance.transform.right.WithY(0).normalized;

        _moveDir = (a * _controller.ForwardSpeed + b * _controller.Strafe).normalized;
        if (worldSpaceEvade)
        {
          // The ground-plane direction is written as (x, z, 0), which moves its depth component
          // into y.
          _moveDir.y = _moveDir.z;
          _moveDir.z = 0;
          _controller.Evade = _moveDir;
        }
        else
        {
          var dotFwd = Vector3.Dot(_moveDir, _controller.transform.forward);
          var dotSide = Vector3.Dot(_moveDir, _controller.transform.right);
          var localMoveDir = Vector3.zero;
          // This snaps the evade to one of four local directions. Forward or back wins only when
          // its dot product beats the sideways one by more than 0.1. For example, dotFwd 0.6 and
          // dotSide -0.55 give 0.6 > 0.65, which is false, so Evade becomes (-1, 0, 0).
          var testFwd = Mathf.Abs(dotFwd) > Mathf.Abs(dotSide) + 0.1f;

          localMoveDir.x = testFwd ? 0 : Mathf.Sign(dotSide);
          localMoveDir.y = testFwd ? Mathf.Sign(dotFwd) : 0;
          _controller.Evade = localMoveDir;
        }
      }
    }

    void Awake()
    {
      // A HeroController is required on the same GameObject, because every handler and the
      // per-frame update dereference it.
      _controller = GetComponent<HeroController>();
      _controller.lookAtBoss = false;
    }

    void OnDestroy()
    {
      _player?.ClearInputEventDelegates();
    }

    void Update()
    {
      // Nothing runs until SetCharacter has assigned a player.
      if (_player == null) return;
      _UpdateMovement();
      _UpdateAim();
    }
  }
}
