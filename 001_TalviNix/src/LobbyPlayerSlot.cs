/**
 * This component handles all the processing and control for a UI player slot when waiting in the pre game lobby area.
 */

namespace TalviNix
{
    using UnityEngine;
    using UI;
    using Utils;

    public class LobbyPlayerSlot : MonoBehaviour
    {
        public Transform geometryRoot;
        public Transform geometryRoot_Addon;
        public GameObject navigablePanelPrefab;
        public Sprite aiIcon;
        public Sprite readyIcon;

        [Header("Emotes")]
        public string emoteActionName = "UIPlayerEmote";

        public Color aiNameColor;

        [HideInInspector]
        public int slotId;

        /// <summary>
        /// While this is true, LobbyMenu's join, leave, ready, avatar and gadget handlers leave
        /// this slot unchanged.
        /// </summary>
        public bool IsBusy { get; set; }

        protected float _resRatioY = 1f;
        protected float _resRatioX = 1f;

        protected IGameRoomPlayer _player;

        protected CharacterDescription _characterDescription;
        /// <summary>
        /// Set only for a local human player; it stays null for bots, which turns off
        /// _ProcessSlotActions.
        /// </summary>
        protected Rewired.Player _inputPlayer;

        protected GameObject _displayGeometry;
        protected GameObject _displayGeometry_Addon;

        private UIPlayerNavigablePanel _navigablePanel;
        private float _aspect = 1.77f;

        private float _fov;

        public IGameRoomPlayer Player
        {
            get
            {
                return _player;
            }
            set
            {
                _SetPlayer(value);
            }
        }

        public Rewired.Player InputPlayer { get { return _inputPlayer; } }
        public virtual UIPlayerNavigablePanel NavigablePanel { get { return _navigablePanel; } set { _navigablePanel = value; } }
        public virtual PlayerFaction PlayerFaction { get { return PlayerFaction.NONE; } }
        public UI.Menu ParentMenu { get; set; }

        /// <summary>
        /// Removes the first child under geometryRoot so the slot starts without leftover geometry.
        /// </summary>
        protected virtual void Awake()
        {
            if (geometryRoot.childCount > 0)
            {
                Destroy(geometryRoot.GetChild(0).gameObject);
            }
        }

        /// <summary>
        /// Clears the player and input player each time the slot is enabled, without redrawing the
        /// avatar.
        /// </summary>
        void OnEnable()
        {
            _Init();
        }

        private void _Init()
        {
            _player = null;
            _inputPlayer = null;
        }

        public virtual void OnActivate()
        {

        }

        public virtual void OnDeactivate()
        {

        }

        /// <summary>
        /// Changes the shared canvas reference width to the screen width and shifts the panel's
        /// parent left by half of it. The ratio comes from the old reference width. Example: with a
        /// 1920 reference on a 2560 screen the ratio is 1.33 and the shift is about 1707; on later
        /// frames the ratio is 1 and the shift is 1280. The panel is then placed at the slot's
        /// screen x.
        /// </summary>
        public virtual void Run()
        {
            _resRatioX = Screen.width / ParentMenu.CanvasScaler.referenceResolution.x;
            ParentMenu.CanvasScaler.referenceResolution = new Vector2(Screen.width, ParentMenu.CanvasScaler.referenceResolution.y);
            NavigablePanel.transform.parent.localPosition = Vector3.left * ParentMenu.CanvasScaler.referenceResolution.x * _resRatioX * 0.5f;
            ((RectTransform)NavigablePanel.transform).anchoredPosition3D = VideoManager.Instance.UICamera.Camera.WorldToScreenPoint(transform.position).WithY(0).WithZ(0);

            _ProcessSlotActions();
        }

        protected virtual void _ProcessSlotActions()
        {
            // Needs both an input player and a room player; the back button then takes the player
            // out of the room.
            if (_inputPlayer == null || _player == null)
            {
                return;
            }

            if (_inputPlayer.GetButtonDown("UIPlayerBack"))
            {
                GameManagers.Room.PlayerLeave(_player);
                SoundManager.Play(SoundManager.UIEvent.Leave);
            }
        }

        /// <summary>
        /// Null resets the input player and character description. Otherwise the ready icon shows
        /// AI or ready, the character description is fetched, and only a local human gets a Rewired
        /// input player. The avatar is redrawn in both cases.
        /// </summary>
        protected virtual void _SetPlayer(IGameRoomPlayer player)
        {
            _player = player;
            if (player != null)
            {
                NavigablePanel.SetReadyIcon(player.IsBot() ? aiIcon : readyIcon, Color.white);

                _characterDescription = GameManagers.Characters.GetPlayerCharacter(_player).Description;

                if (GameManagers.Room.IsLocal(player) && player.IsHuman())
                {
                    _inputPlayer = Rewired.ReInput.players.GetPlayer(player.Description.localId);
                }
            }
            else
            {
                _Init();
                _characterDescription = null;
            }
            UpdateAvatar();
        }

        protected virtual void _OnPlayerMenu()
        {

        }

        public virtual void NextGadget()
        {
            GameManagers.Characters.ChangeGadget(_player, true);
        }

        public virtual void PreviousGadget()
        {
            GameManagers.Characters.ChangeGadget(_player, false);
        }

        public virtual void NextAvatar()
        {
            GameManagers.Characters.ChangeAvatar(_player, true, null);
        }

        public virtual void PreviousAvatar()
        {
            GameManagers.Characters.ChangeAvatar(_player, false, null);
        }

        public virtual void ReadyPlayer()
        {
            GameManagers.Room.SetPlayerReady(_player, true);
        }

        public virtual void UpdateReady()
        {
            if (Player != null && Player.IsReady)
            {
                NavigablePanel.SetReadyState(true);
                // The ready sound plays only for non-bot players.
                if (!Player.IsBot())
                {
                    SoundManager.Play(SoundManager.UIEvent.Ready);
                }
            }
            else
            {
                NavigablePanel.SetReadyState(false);
            }
        }

        /// <summary>
        /// Destroys the previous geometry before DisplayAvatar; the base DisplayAvatar draws
        /// nothing.
        /// </summary>
        public virtual void UpdateAvatar()
        {
            if (_displayGeometry != null)
            {
                Destroy(_displayGeometry);
                _displayGeometry = null;
            }

            DisplayAvatar(_player);
        }

        public virtual void DisplayAvatar(IGameRoomPlayer player)
        {

        }

        public void PlayFx(ParticleSystem particleSystem)
        {
            // An effect that is already active is switched off and on again so that Play starts it
            // fresh. Play(true) also plays the child particle systems.
            if (particleSystem.gameObject.activeSelf)
            {
                particleSystem.gameObject.SetActive(false);
                particleSystem.gameObject.SetActive(true);
                particleSystem.Play(true);
            }
            else
            {
                particleSystem.gameObject.SetActive(true);
                particleSystem.Play(true);
            }
        }

        public virtual void UpdateGadget()
        {

        }
    }
}
