/*
 * Controls one god's door in the halls, chosen by godType. Awake shows the door already open when
 * the campaign's next destination is not Valhalla. Start warps the player to teleportDesiredOrigin
 * when the current location is this door's portal destination, then _SetupDoor applies access and
 * level effects; favor changes for this god rerun _SetupDoor. TryOpenTheDoor either plays the fail
 * animation or starts _DoorTeleportRoutine. That routine waits for the Animator's "DoorOpen" event
 * to set DoorIsOpened before running the cutscene, teleport and room activation.
 */
using TalviNix.Game;
using System.Collections;
using TalviNix.Inventory;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix.Progression
{
    public class GodDoor : MonoBehaviour
    {
        public float cutsceneTime = 2f;
        public float lightBlindTime = 1f;

        #region Private Attributes
        /// <summary>
        /// TryOpenTheDoor returns at once while this is set; the failed path sets it and
        /// _DoorTeleportRoutine clears it at its end.
        /// </summary>
        bool _doorUnderUse;
        public bool DoorUnderUse
        {
            get
            {
                return _doorUnderUse;
            }
        }

        bool _doorIsOpened;
        public bool DoorIsOpened
        {
            get
            {
                return _doorIsOpened;
            }
            // One-way: false is ignored, and once true the door stays open with the back panel
            // shown.
            protected set
            {
                if (!value) return;
                _doorIsOpened = true;
                backPanel.gameObject.SetActive(_doorIsOpened);
            }
        }

        [Header("References")]
        public Animator doorAnim;
        public OffsetTextureOverTime[] itemAvailable_Otot;
        public OffsetTextureOverTime[] offsetTextureOverTime;
        public HeroPlayerTeleporter godTeleporter;
        public CampaignTravelPortal campaignTravel;
        public GameObject teleportFx;
        public GameObject backPanel;
        public Transform teleportDesiredOrigin;

        [Header("Parameters")]
        public Texture fullTexture;
        public Texture emptyTexture;
        public ItemProvider godType;

        [Header("Events")]
        public UnityEvent onTryOpenSuccess;
        public UnityEvent onTryOpenFail;
        public UnityEvent onNoAccess;

        AnimatorEventReceiver _eventReceiver;
        GodProgress _gp;
        bool _maxLevel;
        /// <summary>
        /// Set by _SetupDoor from the gods manager; TryOpenTheDoor branches on it.
        /// </summary>
        bool _hasAccess;
        InteractionTrigger _interactionTrigger;

        void Awake()
        {
            _eventReceiver = doorAnim.GetComponent<AnimatorEventReceiver>();
            if (_eventReceiver)
            {
                _eventReceiver.OnAnimatorEvent += _OnAnimEvent;
            }
            teleportFx.SetActive(false);
            backPanel.gameObject.SetActive(false);
            _gp = GameManagers.Progression.Gods.GetGodProgress((int)godType);
            // Writes the field directly and uses "QuickOpen", so no "DoorOpen" event is needed for
            // the door to count as open.
            if (GameState<GameStateCampaign>.Instance.NextDestination != TravelDestinations.VALHALLA)
            {
                _doorIsOpened = true;
                for (int i = 0; i < offsetTextureOverTime.Length; ++i)
                {
                    offsetTextureOverTime[i].OverrideTextures(fullTexture);
                }
                backPanel.gameObject.SetActive(true);
                doorAnim.SetTrigger("QuickOpen");
            }
            
            _interactionTrigger = GetComponentInChildren<InteractionTrigger>();
            GameManagers.Progression.Gods.OnGodFavorChanged += _OnGodFavorChanged;
        }

        private void OnDestroy()
        {
            if (GameManagers.Progression)
            {
                GameManagers.Progression.Gods.OnGodFavorChanged -= _OnGodFavorChanged;
            }
        }

        void Start()
        {
            // Places the hero and the camera at teleportDesiredOrigin when the current location
            // already matches this door's destination.
            if (ProgressionManager.CurrentLocation == campaignTravel.travelDestination)
            {
                ProgressionManager.SetCurrentLocation(campaignTravel.travelDestination);
                HallsOfFavorController.Instance.Warp(teleportDesiredOrigin.position, teleportDesiredOrigin.rotation);
                HallsOfFavorCamera.Instance.Warp(teleportDesiredOrigin.position, teleportDesiredOrigin.rotation);
            }
            // Runs in Start, after Awake has found the interaction trigger it enables.
            _SetupDoor();
        }

        void _OnAnimEvent(string evName)
        {
            if (evName.Equals("DoorOpen"))
            {
                DoorIsOpened = true;
            }
        }
        #endregion

        #region Public Functions
        public void ApproachDoor()
        {
            for (int i = 0; i < offsetTextureOverTime.Length; ++i)
            {
                offsetTextureOverTime[i].PlayFx(true);
            }
        }

        public void DepartDoor()
        {
            for (int i = 0; i < offsetTextureOverTime.Length; ++i)
            {
                offsetTextureOverTime[i].PlayFx(false);
            }
        }

        public void TryOpenTheDoor()
        {
            if (_doorUnderUse)
                return;
            
            // Without access the door plays "OpenFail" and fires onTryOpenFail instead of opening.
            if (!_hasAccess)
            {
                _doorUnderUse = true;
                doorAnim.SetTrigger("OpenFail");
                onTryOpenFail.Invoke();
                return;
            }

            for (int i = 0; i < offsetTextureOverTime.Length; ++i)
            {
                offsetTextureOverTime[i].OverrideTextures(fullTexture);
            }

            // Started before the "Open" trigger. It runs at once up to its wait, disabling hero
            // control and manual camera control, then resumes when the animation's "DoorOpen"
            // event sets DoorIsOpened. If the door is already open it continues without that
            // event.
            StartCoroutine(_DoorTeleportRoutine());
            doorAnim.SetTrigger("Open");
            onTryOpenSuccess.Invoke();
            backPanel.gameObject.SetActive(true);
        }

        public IEnumerator _DoorTeleportRoutine()
        {
            if (teleportFx)
            {
                teleportFx.SetActive(false);
            }
            HallsOfFavorController.Instance.ControllerActive = false;
            // A counter, incremented rather than set.
            HallsOfFavorCamera.Instance.DisableManualControl++;
            yield return new WaitUntil(() =>
            {
                return DoorIsOpened;
            });
            HallsOfFavorController.Instance.Ascend();
            HallsOfFavorController.Instance.TakeLookAt(transform, teleportDesiredOrigin.position);
            campaignTravel.ActivateTraveler(false);
            // With the defaults, cutsceneTime 2 and lightBlindTime 1, the teleport starts 2 s
            // after the door opens and the camera blinds 1 s after that.
            yield return new WaitForSeconds(cutsceneTime);

            teleportFx.transform.position = HallsOfFavorController.Instance.transform.position;
            teleportFx.SetActive(true);
            godTeleporter.TeleportPlayer();

            yield return new WaitForSeconds(lightBlindTime);
            HallsOfFavorCamera.Instance.LightBlinded = true;
            campaignTravel.ActivateRoom(true);
            _doorUnderUse = false;
        }

        /// <summary>
        /// Refreshes access and level visuals. A level of 1 or more starts the item effects; no
        /// access then overrides them with emptyTexture and stops them, so for a god at level 2
        /// without access the effects are started and immediately stopped.
        /// </summary>
        void _SetupDoor()
        {
            var blessings = ProgressionManager.GetValhallaBlessings(ProgressionManager.CurrentAvatarType, godType);
            var godFavorConfig = GameManagers.Progression.Gods.GetGodFavorConfig(godType);
            var god = GameManagers.Progression.Gods.GetGodProgress((int)godType);
            _hasAccess = GameManagers.Progression.Gods.HasAccess(godType);
            int currentLevel = godFavorConfig.FindCurrentLevel(god.favor);
            _maxLevel = godFavorConfig.IsMaxLevel(currentLevel);
            if (currentLevel >= 1)
            {
                for (int i = 0; i < itemAvailable_Otot.Length; i++)
                {
                    itemAvailable_Otot[i].PlayFx(true);
                }
            }
            if (!_hasAccess)
            {
                for (int i = 0; i < itemAvailable_Otot.Length; i++)
                {
                    itemAvailable_Otot[i].OverrideTextures(emptyTexture);
                    itemAvailable_Otot[i].StopFx(null);
                }
                onNoAccess.Invoke();
            }
            // The trigger follows access, so a later favor change that grants access re-enables it.
            if (_interactionTrigger != null)
            {
                _interactionTrigger.enabled = _hasAccess;
            }
        }

        private void _OnGodFavorChanged(ItemProvider god)
        {
            // Only changes for this door's god refresh it.
            if (god == godType)
            {
                _SetupDoor();
            }
        }
        #endregion
    }

}
