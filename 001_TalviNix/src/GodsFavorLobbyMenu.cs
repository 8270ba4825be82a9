/*
 * Runs a short favor screen. Activating the menu clears earlier display geometry and restarts
 * FavorRoutine, which swaps to the favor camera and waits totalTime seconds or until skip or back
 * input. It then restores render settings and the lobby camera, and shows LobbyMenu.
 * _PlayFavorMeters turns a god's favor gain into start and end fill ratios for that god's meter. A
 * level-up on any meter plays a stop sound, and the first one also cheers on the displayed
 * character. _DisplayAvatar and _PrepareGadgetFx dress the character model and pick a hero effect
 * by gadget id.
 */
using TMPro;
using System;
using Rewired;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.UI;
using TalviNix.Utils;
using System.Collections.Generic;
using TalviNix.Progression;
using TalviNix;

public class GodsFavorLobbyMenu : SimpleMenu<GodsFavorLobbyMenu> {
    // Types
    [Serializable]
    public struct FavorMeterCombo {
        public FavorMeter favorMeter;
        public int gadgetId;
        public ParticleSystem heroFx;
        public OffsetTextureOverTime godOffsetFx;
    }

    // Fields
    // Timing
    [Header("Tuning")]
    public float totalTime = 3.0f;
    /// <summary>
    /// Duration passed to each meter's RaiseToRatio.
    /// </summary>
    public float barsTime  = 1.0f;

    // Inputs
    [Header("Input")]
    public string playerSkipButton = "UIPlayerBack";

    // Meters
    [Header("Favor Meters")]
    public FavorMeterCombo helMeter;
    public FavorMeterCombo lokiMeter;
    public FavorMeterCombo thorMeter;
    public FavorMeterCombo freyjaMeter;
    public FavorMeterCombo idunMeter;
    public FavorMeterCombo odinMeter;

    // Refs
    [Header("References")]
    public GameObject favorCamera;
    public Transform  vikingSpawn;
    public Transform  bossSpawn;
    public Transform  fxSpawn;
    public AudioSource chainRattleSound;
    public AudioSource chainStopSound;

    public Camera lobbyCamera;

    // Boss Stuff
    [Header("Boss and Viking specifics")]
    public Transform bossObjects;

    // Skybox
    public Transform vikingObjects;
    public Material        bossSkyboxMaterial;
    public Color           bossFogColor;
    public Color           heroFogColor;
    private Coroutine _favorRoutine;
    // Input
    protected Player _inputPlayer;

    // Geometry from about menu
    private GameObject _displayGeometry;
    private bool       _backPressed;

    // Particle system for hero
    private ParticleSystem _charFx;
    private Animator   _charAnim;
    private Material   _originalSkyMat;
    private Color      _originalFogColor;

    private bool _cheered;

    // Methods
    protected override void Awake() {
        base.Awake();

        favorCamera.SetActive(false);
        bossObjects.gameObject.SetActive(false);
        vikingObjects.gameObject.SetActive(false);

        // All six meters share one handler, which receives the god as its argument.
        helMeter.favorMeter.OnLevelUp    += _OnLevelUp;
        lokiMeter.favorMeter.OnLevelUp   += _OnLevelUp;
        thorMeter.favorMeter.OnLevelUp   += _OnLevelUp;
        freyjaMeter.favorMeter.OnLevelUp += _OnLevelUp;
        idunMeter.favorMeter.OnLevelUp   += _OnLevelUp;
        odinMeter.favorMeter.OnLevelUp   += _OnLevelUp;
    }

    public override void OnActivate() {
        // Reset before activation so that a back press from an earlier showing cannot end the new
        // routine on its first frame.
        _backPressed = false;
        base.OnActivate();
        if ( _displayGeometry ) {
            Destroy(_displayGeometry);
        }

        // Stopping the previous routine keeps two routines from restoring the cameras and showing
        // the lobby twice.
        if ( null != _favorRoutine ) {
            StopCoroutine(_favorRoutine);
        }

        _favorRoutine = StartCoroutine(FavorRoutine());
    }

    public override void OnDeactivate() {
        base.OnDeactivate();
        if ( _charFx != null ) {
            Destroy(_charFx);
        }
    }

    private IEnumerator FavorRoutine() {
        
        // Rewire camera
        VideoManager.Instance.UICamera.gameObject.SetActive(false);
        favorCamera.SetActive(true);
        lobbyCamera.enabled = false;

        // Time is summed from frame deltas; for example, with totalTime 3 at 60 frames per second
        // the loop runs about 180 frames. The input check comes before the yield, so a skip acts
        // on the frame in which it is read.
        for ( float t = 0.0f;
              t < totalTime;
              t += Time.deltaTime ) {
            if ( _inputPlayer.GetButtonDown(playerSkipButton) || _backPressed ) {
                break;
            }

            yield return null;
        }
        
        // Restore skybox and fog
        RenderSettings.skybox = _originalSkyMat;
        RenderSettings.fogColor = _originalFogColor;
        RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Skybox;
        
        // Restore camera
        favorCamera.SetActive(false);
        lobbyCamera.enabled = true;
        
        SimpleMenu<LobbyMenu>.Show();
    }

    private void _PlayFavorMeters( ItemProvider itemProvider, PlayerFaction faction, int avatarId,  float favorGain ) {
        // Both ratios start at 1, so for a god at max level the meter is asked to go from full to
        // full, starting from level 0.
        float startingProgress = 1.0f;
        float endingProgress = 1.0f;
        int startingLevel = 0;
        int godCurrentLevel = 0;
        
        GodFavorData god = GameManagers.Progression.Gods.GetGodFavorConfig(itemProvider);
         GodProgress progress = GameManagers.Progression.Gods.GetGodProgress((int)itemProvider);
         godCurrentLevel = god.FindCurrentLevel(progress.favor);

         BlessingsContainer blessingsContainer = ProgressionManager.GetValhallaBlessings(ProgressionManager.CurrentAvatarType, itemProvider);
         List<int> unlockedCusElements = ProgressionManager.GetAllUnlockedElements(faction, ProgressionManager.CurrentAvatarType);
         // Number of blessings available at the god's current level, given the unlocked elements.
         // Its being above zero is passed to the god's offset effect.
         int gAvailableBlessings = blessingsContainer.GetAvailableElements(godCurrentLevel, unlockedCusElements).Count;


         if ( !god.MaxLevelReached( progress) ) {
             // The level and ratio before the gain come from subtracting the gain, truncated to an
             // int, from the current favor. For example, if favor 80 before the gain lies at level
             // 0 between thresholds 0 and 100, the start ratio is 0.8. If the current favor 130
             // lies at level 1 between 100 and 250, the end ratio is 0.2, raised to 1.2 because a
             // level was crossed. The code adds exactly 1 however many levels were crossed.
             startingLevel     = god.FindCurrentLevel(progress.favor - (int)favorGain);
             startingProgress = Mathf.InverseLerp(god.GetFavorThreshold(startingLevel),
                                                  god.GetFavorThreshold(startingLevel + 1),
                                                  progress.favor - (int)favorGain);
             endingProgress = Mathf.InverseLerp(god.GetFavorThreshold(godCurrentLevel),
                                                god.GetFavorThreshold(godCurrentLevel + 1), progress.favor);
             if ( startingLevel < godCurrentLevel ) {
                 endingProgress += 1.0f;
             }
         }

        // Only the matching god's meter is raised; a provider outside the six cases plays nothing.
        switch ( itemProvider ) {
        // Freyja
        case ItemProvider.Freyja:
            freyjaMeter.favorMeter.RaiseToRatio(startingProgress, endingProgress, barsTime, startingLevel, avatarId, faction);
            freyjaMeter.godOffsetFx.PlayFx(gAvailableBlessings > 0);

            break;
        // Thor
        case ItemProvider.Thor:
            thorMeter.favorMeter.RaiseToRatio(startingProgress, endingProgress, barsTime, startingLevel, avatarId, faction);
            thorMeter.godOffsetFx.PlayFx(gAvailableBlessings > 0);
            break;
        // Odin
        case ItemProvider.Odin:
            odinMeter.favorMeter.RaiseToRatio(startingProgress, endingProgress, barsTime, startingLevel, avatarId, faction);
            odinMeter.godOffsetFx.PlayFx(gAvailableBlessings > 0);

            break;
        // Loki
        case ItemProvider.Loki:
            lokiMeter.favorMeter.RaiseToRatio(startingProgress, endingProgress, barsTime, startingLevel, avatarId, faction);
            lokiMeter.godOffsetFx.PlayFx(gAvailableBlessings > 0);

            break;
        // Helheim
        case ItemProvider.Hel:
            helMeter.favorMeter.RaiseToRatio(startingProgress, endingProgress, barsTime, startingLevel, avatarId, faction);
            helMeter.godOffsetFx.PlayFx(gAvailableBlessings > 0);

            break;
        // Idunn
        case ItemProvider.Idun:
            idunMeter.favorMeter.RaiseToRatio(startingProgress, endingProgress, barsTime, startingLevel, avatarId, faction);
            idunMeter.godOffsetFx.PlayFx(gAvailableBlessings > 0);

            break;
        }
    }

    private void _DisplayAvatar(IPlayerCharacter playerCharacter) {
        _displayGeometry.transform.localScale = Vector3.one;
        GeometryCustomizationHelper customizationHelper = _displayGeometry.GetComponent<GeometryCustomizationHelper>();
        if ( customizationHelper != null ) {
            customizationHelper.RefreshLook(playerCharacter.Customization);
        }

        IColorable colorable = _displayGeometry.GetComponent<IColorable>();
        if ( colorable != null ) {
            colorable.ColorableColor = playerCharacter.RoomPlayer.Description.color;
        }
        // The Animator found here is kept so that _OnLevelUp can trigger Cheer on it.
        _charAnim = _displayGeometry.GetComponentInChildren<Animator>();
        if ( _charAnim != null ) {
            _charAnim.SetTrigger("Greet");
        }
    }

    private void _OnLevelUp(ItemProvider itemProvider) {
        chainStopSound.Play();
        // _cheered is set only here, so this menu object cheers once across all level-ups and
        // activations.
        if ( !_cheered ) {
            if ( _charAnim != null ) {
                _cheered = true;
                _charAnim.SetTrigger("Cheer");
            }
        }

        switch ( itemProvider ) {
        case ItemProvider.Freyja:
            break;
        case ItemProvider.Thor:
            break;
        case ItemProvider.Odin:
            break;
        case ItemProvider.Loki:
            break;
        case ItemProvider.Hel:
            break;
        case ItemProvider.Idun:
            break;
        }
    }

    private void _PrepareGadgetFx(IPlayerCharacter playerCharacter) {
        // Only heroes get an effect. The first meter whose gadget id matches wins, checked in the
        // order Hel, Freyja, Thor, Loki, Idun, Odin, and no match spawns nothing.
        if ( playerCharacter.RoomPlayer.Faction == PlayerFaction.HERO ) {
            if ( helMeter.gadgetId == playerCharacter.Description.gadgetId ) {
                _charFx = Instantiate(helMeter.heroFx, fxSpawn);
                _charFx.Play(true);
            } else if ( freyjaMeter.gadgetId == playerCharacter.Description.gadgetId ) {
                _charFx = Instantiate(freyjaMeter.heroFx, fxSpawn);
                _charFx.Play(true);
            } else if ( thorMeter.gadgetId == playerCharacter.Description.gadgetId ) {
                _charFx = Instantiate(thorMeter.heroFx, fxSpawn);
                _charFx.Play(true);
            } else if ( lokiMeter.gadgetId == playerCharacter.Description.gadgetId ) {
                _charFx = Instantiate(lokiMeter.heroFx, fxSpawn);
                _charFx.Play(true);
            } else if ( idunMeter.gadgetId == playerCharacter.Description.gadgetId ) {
                _charFx = Instantiate(idunMeter.heroFx, fxSpawn);
                _charFx.Play(true);
            } else if ( odinMeter.gadgetId == playerCharacter.Description.gadgetId ) {
                _charFx = Instantiate(odinMeter.heroFx, fxSpawn);
                _charFx.Play(true);
            }
        }
    }

    public override void OnBackPressed() {
        // Only sets a flag; FavorRoutine reads it each frame and ends early, rather than the menu
        // leaving directly.
        _backPressed = true;
    }
}
