/*
 * Base for one player's position on the awards screen. AwardsMenu creates a display panel for the
 * slot, assigns the panel and then the room player, calls Run every frame to fit the cameras and
 * the panel to the current screen, and calls End when the sequence finishes. Subclasses supply the
 * faction, which picks the panel's parent, and the ReceiveAward behaviour.
 */
using TalviNix.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix
{
    public abstract class AwardPlayerSlotBase : MonoBehaviour
    {
        private UILobbyDisplayPanel _displayPanel;
        public GameObject displayPanelPrefab;

        public Rewired.Player _inputPlayer;
        protected IGameRoomPlayer _player;

        private float _resRatio;
        private float _resRatioY;
        private float _resRatioX;
        private float _aspect;
        private float _fov;

        public virtual PlayerFaction Faction { get; protected set; }

        /// <summary>
        /// The setter expects a non-null panel because it configures it at once: only the large
        /// banner stays shown, and every other button and banner group is hidden.
        /// </summary>
        public virtual UILobbyDisplayPanel DisplayPanel
        {
            get
            {
                return _displayPanel;
            }
            set
            {
                _displayPanel = value;
                DisplayPanel.ShowLargeBanner(true);
                DisplayPanel.ShowDirectionalButtons(false);
                DisplayPanel.ShowMouseOnlyButtons(false);
                DisplayPanel.ShowSystemButtons(false);
                DisplayPanel.ShowSmallBanner(false);
                DisplayPanel.ShowReadyButtons(false);
            }
        }

        public AwardsMenu ParentMenu { get; set; }

        public IGameRoomPlayer Player
        {
            get { return _player; }
            set { _SetPlayer(value); }
        }

        /// <summary>
        /// Call only after DisplayPanel is set, since a non-null player makes the panel show its
        /// bottom info; SetupSlots keeps that order.
        /// </summary>
        protected virtual void _SetPlayer(IGameRoomPlayer player)
        {
            _player = player;
            if (player != null)
            {
                DisplayPanel.ShowBottomInfo(true);
            }
        }

        public virtual void ReceiveAward() { }

        public virtual void Run()
        {
            _resRatioY = Screen.height / ParentMenu.cvScaler.referenceResolution.y;
            _resRatioX = Screen.width / ParentMenu.cvScaler.referenceResolution.x;
            _aspect = (float)Screen.width / Screen.height;

            // Horizontal scale to scale with ascpect ratio.
            ParentMenu.cvScaler.referenceResolution = new Vector2(Screen.width, ParentMenu.cvScaler.referenceResolution.y);
            // Screens narrower than 1.77 widen the field of view in proportion. At 4:3 (aspect
            // 1.333), a base fov of 30 becomes 30 × 1.77 / 1.333, about 39.8.
            _fov = (_aspect < 1.77) ? ParentMenu.fov * (1.77f / _aspect) : ParentMenu.fov;

            // Vertical scale (keep as-is)
            ParentMenu.uiCamera.fieldOfView = _fov * _resRatioY;
            ParentMenu.lobbyCamera.fieldOfView = _fov;

            //Position panels horizontally if they're on the edges of the screen space
            DisplayPanel.transform.parent.transform.localPosition = Vector3.left * ParentMenu.cvScaler.referenceResolution.x * _resRatioX * 0.5f;

            //Adjust displayPanel vertically to player
            ((RectTransform)DisplayPanel.transform).anchoredPosition3D = VideoManager.Instance.UICamera.Camera.WorldToScreenPoint(transform.position).WithY(0f).WithZ(0f);

            ////Zoom depending on widescreen mode
            _resRatio = Screen.width / ParentMenu.cvScaler.referenceResolution.x;
            VideoManager.Instance.UICamera.Camera.fieldOfView = ParentMenu.fov * _resRatio;
        }

        public virtual void End()
        {
            if (DisplayPanel == null)
            {
                return;
            }

            DisplayPanel.SetPlayerTitle(null, false);
            DisplayPanel.SetAvatarName(null, false);
            DisplayPanel.ShowBottomInfo(false);
            DisplayPanel.ShowLargeBanner(false);
        }
    }
}
