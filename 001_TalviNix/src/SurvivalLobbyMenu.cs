/*
 * Runs the single-hero survival lobby. Awake links the slot to this menu. Start creates the slot's
 * navigable panel, subscribes to room ready, avatar and gadget events, and gives the slot player
 * 0. Every update recomputes the camera field of view and runs the slot. The events only forward
 * to the slot's update methods. OnDestroy unsubscribes, checking each manager for null.
 */
using TalviNix.Progression;
using TalviNix.UI;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class SurvivalLobbyMenu : SimpleMenu<SurvivalLobbyMenu>
    {
        public SurvivalHeroLobbySlot lobbySlot;
        public CanvasScaler cvScaler;
        public RectTransform lobbyPanelHero;

        [Space]
        public GameObject resetHintsButton;

        public Camera uiCamera;
        public Camera lobbyCamera;
        public float fov = 45f;

        protected override void Awake()
        {
            base.Awake();
            lobbySlot.ParentMenu = this;
        }

        void Start()
        {
            UpdateCameraFov();

            GameObject panelHero = Instantiate(lobbySlot.navigablePanelPrefab, lobbyPanelHero);
            RectTransform heroSlotRt = panelHero.GetComponent<RectTransform>();
            if (heroSlotRt)
            {
                heroSlotRt.localPosition = Vector3.zero;
                // After zeroing the local position, the panel's x and z come from the slot's world
                // position projected through uiCamera, and its y is kept. This places the panel in
                // line with the slot on screen.
                heroSlotRt.position = new Vector3(this.uiCamera.WorldToScreenPoint(lobbySlot.transform.position).x, heroSlotRt.position.y, uiCamera.WorldToScreenPoint(lobbySlot.transform.position).z);
                lobbySlot.NavigablePanel = panelHero.GetComponent<UIPlayerNavigablePanel>();
            }

            GameManagers.Room.OnPlayerReadyChange += _OnPlayerReadyChange;
            GameManagers.Characters.RegisterAvatarChangeCallback(_OnPlayerAvatarChange);
            GameManagers.Characters.RegisterGadgetChangeCallback(_OnPlayerGadgetChange);

            // The base menu's CanvasScaler property is given the inspector scaler.
            CanvasScaler = cvScaler;
            lobbySlot.Player = GameManagers.Room.GetPlayer(0);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // The hero panel is hidden while the menu is inactive and shown again in OnActivate.
            lobbyPanelHero.gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (GameManagers.Room != null)
            {
                GameManagers.Room.OnPlayerReadyChange -= _OnPlayerReadyChange;
            }
            if (GameManagers.Characters != null)
            {
                GameManagers.Characters.UnregisterAvatarChangeCallback(_OnPlayerAvatarChange);
                GameManagers.Characters.UnregisterGadgetChangeCallback(_OnPlayerGadgetChange);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            lobbyPanelHero.gameObject.SetActive(true);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            UpdateCameraFov();
            lobbySlot.Run();
        }

        public void OnBtnResetHints()
        {
        }

        public void OnBtnReady()
        {
            GameManagers.Room.SetPlayerReady(lobbySlot.Player, true);
        }

        public void UpdateCameraFov()
        {
            // Screens narrower than 1.77 widen the field of view in proportion. For example, with
            // a reference height of 1080 on a 1440x900 screen, ssRatio is 0.833 and aspect is 1.6.
            // fOV is then 45 × 1.77 / 1.6 ≈ 49.8, so the lobby camera gets 49.8 and the UI camera
            // ≈ 41.5.
            float ssRatio = Screen.height / this.cvScaler.referenceResolution.y;
            float aspect = (float)Screen.width / Screen.height;
            float fOV = (aspect < 1.77 ? this.fov * (1.77f / aspect) : this.fov);
            this.uiCamera.fieldOfView = (fOV * ssRatio);
            this.lobbyCamera.fieldOfView = fOV;
        }

        private void _OnPlayerReadyChange(IGameRoomPlayer player)
        {
            lobbySlot.UpdateReady();
        }

        private void _OnPlayerAvatarChange(IPlayerCharacter playerCharacter)
        {
            lobbySlot.UpdateAvatar();
        }

        private void _OnPlayerGadgetChange(IPlayerCharacter playerCharacter)
        {
            lobbySlot.UpdateGadget();
        }

        public override void OnBackPressed()
        {
            // Back opens the match pause menu and leaves the lobby as it is.
            SimpleMenu<MatchPauseMenu>.Show();
        }
    }
}
