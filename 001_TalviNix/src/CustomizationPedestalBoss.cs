/*
 * Shows a boss avatar model on a pedestal. Activate fires its event and builds the model, while
 * Deactivate or Exit fire theirs and drop the model unless it is kept. InitialiseDisplayGeometry
 * rebuilds the model only when the avatar type, upgrade state or model has changed, then refreshes
 * its look and greets on a change. While focused, Update turns the rotating transform toward one
 * side of the root, and SetDragInput spins it from drags. Awake publishes the latest instance
 * through Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TalviNix.Progression;
using TalviNix.UI;
using TalviNix.Utils;
using TalviNix;

public class CustomizationPedestalBoss : MonoBehaviour, IPointerDragUser {
    // Fields
    [Header("References")]
    public Transform      rootGeometry;
    public Transform      rotatingGeometry;
    public UnityEvent     onActivate;
    public UnityEvent     onDeactivate;
    public UnityEvent     onFocus;
    public UnityEvent     onUnFocus;
    public UnityEvent     onExit;

    public float rotateSpeed    = 150.0f;
    public float maxResetSpeed  = 110.0f;
    [Header("Parameters")]
    public bool  persitentGeometry  = false;

    [Header("FeedbackFx")]
    public GameFx         unlockFx;
    public GameFx         applyFx;

    private bool          _cheerAvailable = true;
    private GameObject    _bossGeo;
    private int           _displayedAvatarType;
    private bool          _rotRight;
    private bool          _rotLeft;
    private bool          _focused;

    // Properties
    public static CustomizationPedestalBoss Instance { get; set; }
    public GameObject Geometry => _bossGeo;
    public bool       IsInFocus => (_focused && _bossGeo != null);
    public bool       IsUpgraded { get; protected set; }

    // Methods
    private void Awake() {
        Instance = this;
    }

    private void Update() {
        if ( IsInFocus ) {
            // Turning happens only when exactly one of the flags is set; both or neither leaves
            // the rotation alone. RotateTowards moves at most rotateSpeed degrees per second, for
            // example 150 × 0.02 s = 3 degrees in one frame.
            if ( !_rotLeft || !_rotRight ) {
                if ( _rotLeft ) {
                    rotatingGeometry.rotation = Quaternion.RotateTowards(rotatingGeometry.rotation,
                                                                         Quaternion.LookRotation(rootGeometry.right, rootGeometry.up),
                                                                         rotateSpeed * Time.deltaTime);
                } else if ( _rotRight ) {
                    rotatingGeometry.rotation = Quaternion.RotateTowards(rotatingGeometry.rotation,
                                                                         Quaternion.LookRotation(-rootGeometry.right, rootGeometry.up),
                                                                         rotateSpeed * Time.deltaTime);
                }
            }
        }
    }

    public void InitialiseDisplayGeometry( int avatarType, bool upgraded = false ) {
        // Type 0 only resets the displayed type and returns, leaving any existing model and
        // IsUpgraded as they are.
        if ( avatarType == 0 ) {
            _displayedAvatarType = 0;
            return;
        }

        if ( _displayedAvatarType != avatarType ||
             _bossGeo                 == null   ||
             upgraded != IsUpgraded) {
            // Clear old geometry
            ClearGeometry();
            _cheerAvailable      = true;
            // Create new geometry
            AvatarLobbyConfigurationBoss CurrentConfig = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.BOSS, avatarType) as AvatarLobbyConfigurationBoss;
            if ( CurrentConfig == null ) {
                return;
            }
            
            // The geometry index is 1 when upgraded and 0 otherwise. The second argument is the
            // current hero configuration.
            _bossGeo = Instantiate(CurrentConfig.GetGeometry(upgraded ? 1 : 0, ProgressionManager.GetCurrentConfig(PlayerFaction.HERO, ProgressionManager.CurrentAvatarType)));
                
            // Each direct child is moved onto the parent's vertical axis, keeping only its local
            // height.
            for ( int i = 0; i < _bossGeo.transform.childCount; i++ ) {
                Transform child = _bossGeo.transform.GetChild(i);
                child.transform.localPosition = Vector3.zero.WithY(child.transform.localPosition.y);
            }
                
            _bossGeo.transform.position   = rootGeometry.transform.position;
            _bossGeo.transform.rotation   = rootGeometry.transform.rotation;
            _bossGeo.transform.localScale = rootGeometry.transform.localScale;
            _bossGeo.transform.SetParent(rootGeometry, true);
        }

        GeometryCustomizationHelper gch = _bossGeo.GetComponent<GeometryCustomizationHelper>();
        if ( gch != null ) {
            gch.RefreshLook(PlayerFaction.BOSS, avatarType);
        }

        // The comparison runs before _displayedAvatarType and IsUpgraded are updated, so Greet
        // plays only when the type or upgrade state changed, not when only a missing model was
        // rebuilt.
        if ( _displayedAvatarType != avatarType || upgraded != IsUpgraded ) {
            Greet();
            _displayedAvatarType = avatarType;
        }

        IsUpgraded = upgraded;
}

    public void PreviewDisplayGeometry( int avatarType, List<int> cusElements ) {
        if ( _bossGeo == null ) {
            return;
        }

        GeometryCustomizationHelper gch = _bossGeo.GetComponent<GeometryCustomizationHelper>();
        if ( gch != null ) {
            gch.ClearLook();
        } else {
            return;
        }

        gch.RefreshLook(cusElements.ToArray());
    }

    public void Greet() {
        if ( _bossGeo ) {
            Animator anim = _bossGeo.GetComponentInChildren<Animator>();
            if ( anim != null ) {
                if ( !anim.GetCurrentAnimatorStateInfo(0).IsName("Greet") ) {
                    anim.SetTrigger("Greet");
                }
            }
        }
    }

    public void Cheer() {
        // Cheer works once per built model; InitialiseDisplayGeometry resets the flag whenever it
        // creates new geometry.
        if ( !_cheerAvailable ) {
            return;
        }
        _cheerAvailable = false;

        Greet();
    }

    public void Focus() {
        onFocus.Invoke();
        _focused         = true;
    }

    public void UnFocus() {
        if ( _focused ) {
            onUnFocus.Invoke();
            _focused = false;
        }
    }

    public void Apply( Color color ) {
        if ( applyFx != null ) {
            IColorable colorable = applyFx.GetComponent<IColorable>();
            if ( colorable != null ) {
                colorable.ColorableColor = color;
            }

            applyFx.PlayFx();
        }
    }

    public void Unlock( Color color ) {
        if ( unlockFx != null ) {
            IColorable colorable = unlockFx.GetComponent<IColorable>();
            if ( colorable != null ) {
                colorable.ColorableColor = color;
            }

            unlockFx.PlayFx();
        }
    }

    public void Activate(int avatarType, bool upgreded = false ) {
        onActivate.Invoke();
        InitialiseDisplayGeometry(avatarType, upgreded);
    }

    public void ClearGeometry() {
        if ( _bossGeo ) {
            // Destroy takes effect at the end of the frame. The field is not cleared, and it
            // compares as null only after that.
            Destroy(_bossGeo);
        }
    }

    public void Deactivate() {
        onDeactivate.Invoke();
        // With persitentGeometry set, the model and displayed type survive deactivation, so the
        // next Activate with the same type reuses the model.
        if ( !persitentGeometry ) {
            _displayedAvatarType = 0;
            ClearGeometry();
        }
    }

    public void Exit() {
        Deactivate();
        onExit.Invoke();
    }

    public void SetDragInput( Vector2 drag ) {
        // Spins around the local up axis. For example, a drag of 5 units to the right turns the
        // model by −5 degrees.
        rotatingGeometry.Rotate(Vector3.up * (-drag.x));
    }
}
