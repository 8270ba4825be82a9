/*
 * Drives the pre-game lobby screen by keeping a fixed array of LobbyPlayerSlot components in step
 * with the room's players, using the room slot id as the array index. Start sets up the slots and
 * places players already in the room, once, before it subscribes to room, match, character, timer
 * and emote events; OnDestroy removes those subscriptions. While the menu is active and the match
 * is in SETUP or DESYNC, each frame polls every Rewired player for join buttons and runs every
 * slot. The join and leave handlers keep an occupied-slot count, and together with room and match
 * state it decides which bot, shuffle, custom-game, emote and join buttons show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.Audio;
using TMPro;
using TalviNix.UI;

namespace TalviNix
{
    public class LobbyMenu : SimpleMenu<LobbyMenu>
    {
        /// <summary>
        /// Counts up in _OnPlayerJoin and down in _OnPlayerLeave and is never recomputed from the
        /// room, so it stays right only if those handlers see every join and leave.
        /// </summary>
        public int OccupiedSlotCount { get { return _occupiedSlotCount; } }

        /// <summary>
        /// Base vertical field of view in degrees for a screen at least 1.77 wide per unit of
        /// height; UpdateCameraFov widens it on narrower screens.
        /// </summary>
        public float fov = 30f;
        /// <summary>
        /// Countdown ticks at or below this many remaining seconds play the tick sound, so with 5
        /// the ticks at 5, 4, 3, 2 and 1 do.
        /// </summary>
        public float timerTickSound = 5f;

        [Header("References")]
        public LobbyPlayerSlot[] playerSlots;
        public AudioMixerSnapshot mixerSnapshot;
        public RectTransform lobbyPanelBoss;
        public RectTransform lobbyPanelHero;
        public Camera uiCamera;
        public Camera lobbyCamera;
        public UnityEngine.UI.CanvasScaler cvScaler;
        public CanvasGroup warningSignCvs;
        public TweenAnimator wariningTweenAnim;
        public GameObject controllerWarning;
        public TMP_Text controllerWariningText;

        [Header ("Timers")]
        public GameObject timerParentPanel;
        public TMP_Text timeCounter;
        public AnimationCurve warningCurve;

        [Header ("Button References")]
        public GameObject addBotButton;
        public GameObject removeBotButton;
        public GameObject bossShuffleButton;
        public GameObject heroShuffleButton;
        public GameObject heroJoinButton;
        public GameObject bossJoinButton;
        public GameObject inviteButtonBackplane;
        public GameObject botsButtonBackplane;
        public GameObject inviteButtonRoot;
        public GameObject botsButtonRoot;
        public GameObject customGameButtonRoot;
        public GameObject customGameButtonBackplane;
        public GameObject emotesButton;

        [Header("Emotes")]
        public EmoteSpeechBubble speechBubblePrefab;
        public EmotesContextConfig emotesConfig;

        /// <summary>
        /// Holds one entry per slot, added in SetupSlots. Each entry is the newest speech bubble,
        /// so the next emote is appended to it and a leaving player's bubble chain can be
        /// deactivated from it.
        /// </summary>
        private Dictionary<LobbyPlayerSlot, EmoteSpeechBubble> _lastSpeechBubble;

        /// <summary>
        /// Gates the per-frame join polling in OnUpdate: it is cleared at once on deactivation but
        /// only set again at the end of the frame after activation.
        /// </summary>
        private bool _assignPlayers = true;
        /// <summary>
        /// Set after the first SetupSlots and _OnMatchSetup pass in Start; before that OnUpdate
        /// does nothing and OnActivate skips slot activation.
        /// </summary>
        private bool _initialized = false;
        private float _time = 0;
        private int _occupiedSlotCount = 0;
        /// <summary>
        /// Together with _joinVikingState, keeps the join buttons' visibility across deactivation,
        /// because OnDeactivate hides both buttons and OnActivate restores them from these fields.
        /// </summary>
        private bool _joinBossState = false;
        private bool _joinVikingState = false;

        /// <summary>
        /// Handle of the running warning animation, so that a new warning restarts the animation
        /// instead of running a second copy.
        /// </summary>
        private Coroutine _warningRoutine;

        protected override void Awake()
        {
            base.Awake();

            _lastSpeechBubble = new Dictionary<LobbyPlayerSlot, EmoteSpeechBubble>();

            timerParentPanel.SetActive(false);

            // Invite controls show only in online mode, and only when the platform's user service
            // supports friend invites.
            bool drawInvite = GameManagers.ModeManager.IsOnlineMode() && GameManagers.Platform.Users.SupportsFriendInvite();
            inviteButtonRoot.SetActive(drawInvite);
            inviteButtonBackplane.SetActive(drawInvite);

            warningSignCvs.gameObject.SetActive(false);
        }

        protected virtual void Start()
        {
            // Slots reach this scaler through ParentMenu.CanvasScaler in their Run, so it has to
            // be set before any slot runs.
            CanvasScaler = cvScaler;

            // Slots must exist and have their panels before existing players are placed on them.
            // SetupSlots adds dictionary keys, so a second run would throw, which this flag
            // prevents.
            if (!_initialized)
            {
                SetupSlots();
                _OnMatchSetup();
                _initialized = true;
            }

            if (GameManagers.Room != null)
            {
                GameManagers.Room.OnPlayerJoin += _OnPlayerJoin;
                GameManagers.Room.OnPlayerLeave += _OnPlayerLeave;
                GameManagers.Room.OnPlayerReadyChange += _OnPlayerReadyChange;

                GameManagers.Room.OnSlotSwap += _OnSlotSwap;
                GameManagers.Room.OnPlayerReplace += _OnPlayerReplace;

                GameManagers.Match.OnStateChanged += _OnMatchStateChange;

                GameManagers.Characters.RegisterAvatarChangeCallback(_OnPlayerAvatarChange);
                GameManagers.Characters.RegisterGadgetChangeCallback(_OnPlayerGadgetChange);

                GameManagers.Match.Timer.OnSecondsTickCountdown += OnForcedReadyTimer;
                GameManagers.Match.Timer.OnTimerStopCountdown += OnTimerStop;
                GameManagers.Match.Timer.OnTimeWarning += Timer_OnTimeWarning;

                GameManagers.Room.OnPlayerEmote += OnPlayerEmote;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (GameManagers.Room != null)
            {
                GameManagers.Room.OnPlayerJoin -= _OnPlayerJoin;
                GameManagers.Room.OnPlayerLeave -= _OnPlayerLeave;
                GameManagers.Room.OnPlayerReadyChange -= _OnPlayerReadyChange;

                GameManagers.Room.OnSlotSwap -= _OnSlotSwap;
                GameManagers.Room.OnPlayerReplace -= _OnPlayerReplace;

                GameManagers.Room.OnPlayerEmote -= OnPlayerEmote;
            }

            if (GameManagers.Match != null)
            {
                GameManagers.Match.Timer.OnSecondsTickCountdown -= OnForcedReadyTimer;
                GameManagers.Match.Timer.OnTimerStopCountdown -= OnTimerStop;
                GameManagers.Match.Timer.OnTimeWarning -= Timer_OnTimeWarning;
                GameManagers.Match.OnStateChanged -= _OnMatchStateChange;

                GameManagers.Characters.UnregisterAvatarChangeCallback(_OnPlayerAvatarChange);
                GameManagers.Characters.UnregisterGadgetChangeCallback(_OnPlayerGadgetChange);
            }
        }

        /// <summary>
        /// Only reacts while the match is in SETUP. Any warning animation already running is
        /// stopped and started again from the beginning.
        /// </summary>
        private void Timer_OnTimeWarning(GameTimer.Warning warning)
        {
            if (GameManagers.Match.GetState() == MatchManager.State.SETUP)
            {
                if (_warningRoutine != null)
                {
                    StopCoroutine(_warningRoutine);
                }
                _warningRoutine = StartCoroutine(_WarningRoutine());
            }
        }

        /// <summary>
        /// Walks the slots and links each one back to this menu. It spawns the slot's navigable
        /// panel under the boss or hero panel, chosen by the slot's faction, and places it
        /// horizontally at the slot's screen position. The panel keeps its own height. The method
        /// also registers an empty speech-bubble entry for each slot.
        /// </summary>
        protected virtual void SetupSlots()
        {
            for (int i = playerSlots.Length - 1; i >= 0; i--)
            {
                playerSlots[i].ParentMenu = this;
                var nav = Instantiate(playerSlots[i].navigablePanelPrefab, playerSlots[i].PlayerFaction == PlayerFaction.BOSS ? lobbyPanelBoss : lobbyPanelHero);
                var navRect = nav.GetComponent<RectTransform>();
                if (navRect)
                {
                    navRect.localPosition = Vector3.zero;
                    navRect.position = new Vector3(uiCamera.WorldToScreenPoint(playerSlots[i].transform.position).x, navRect.position.y, uiCamera.WorldToScreenPoint(playerSlots[i].transform.position).z);

                    playerSlots[i].NavigablePanel = nav.GetComponent<Utils.UIPlayerNavigablePanel>();
                }

                _lastSpeechBubble.Add(playerSlots[i], null);
            }
        }

        /// <summary>
        /// Brings back the UI camera and the lobby mixer snapshot with a half-second blend. Join
        /// polling is turned back on only after the frame ends. The join buttons get back the
        /// visibility saved by OnDeactivate.
        /// </summary>
        public override void OnActivate()
        {
            uiCamera.gameObject.SetActive(true);
            base.OnActivate();
            if (mixerSnapshot)
            {
                mixerSnapshot.TransitionTo(0.5f);
            }

            AssignPlayers(true);

            if (_initialized)
            {
                for (int i = playerSlots.Length - 1; i >= 0; i--)
                {
                    playerSlots[i].OnActivate();
                }
            }

            bossJoinButton.SetActive(_joinBossState);
            heroJoinButton.SetActive(_joinVikingState);
        }

        /// <summary>
        /// Deactivates the slots and stops join polling at once, then saves the join buttons'
        /// visibility before hiding them, so OnActivate can restore it.
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();

            for (int i = 0; i < playerSlots.Length; i++)
            {
                playerSlots[i].OnDeactivate();
            }

            AssignPlayers(false);

            _joinBossState = bossJoinButton.activeInHierarchy;
            _joinVikingState = heroJoinButton.activeInHierarchy;
            bossJoinButton.SetActive(false);
            heroJoinButton.SetActive(false);
        }

        protected override void OnUpdate()
        {
            // Runs before the early returns, so resolution changes also apply while the menu is
            // not initialized or not taking input.
            UpdateCameraFov();
            base.OnUpdate();

            if (!_initialized)
            {
                return;
            }

            if (!_assignPlayers)
            {
                return;
            }

            if (!IsActive)
            {
                return;
            }

            if (GameManagers.Match != null)
            {
                if (GameManagers.Match.GetState() == MatchManager.State.SETUP ||
                    GameManagers.Match.GetState() == MatchManager.State.DESYNC)
                {
                    // The Rewired player index i is what goes to AssignNextPlayer, so each
                    // controller player can join only the faction whose button it pressed.
                    for (int i = 0; i < ReInput.players.playerCount; i++)
                    {
                        Rewired.Player reInputPlayer = ReInput.players.GetPlayer(i);
                        if (reInputPlayer.GetButtonDown("JoinHero"))
                        {
                            (MenuManager.Instance as LobbyMenuManager).AssignNextPlayer(i, PlayerFaction.HERO);
                        }
                        else if (reInputPlayer.GetButtonDown("JoinBoss"))
                        {
                            (MenuManager.Instance as LobbyMenuManager).AssignNextPlayer(i, PlayerFaction.BOSS);
                        }
                    }

                    // Each slot repositions its panel and checks its own player's back button.
                    for (int i = playerSlots.Length - 1; i >= 0; i--)
                    {
                        playerSlots[i].Run();
                    }
                }
            }
        }

        /// <summary>
        /// Example with the reference height at 1080: a 1920x1080 screen has an aspect of about
        /// 1.78, so both cameras stay at 30. A 1440x1080 screen has an aspect of 1.33, so the lobby
        /// camera gets 30 × 1.77 / 1.33 ≈ 39.8. The UI camera also scales by screen height over
        /// reference height, so at 720 pixels high it would get 39.8 × 0.667 ≈ 26.5.
        /// </summary>
        public void UpdateCameraFov()
        {
            float resRatioY = Screen.height / cvScaler.referenceResolution.y;
            float resRatioX = (float)Screen.width / Screen.height;
            float currentFov = resRatioX < 1.77f ? fov * (1.77f / resRatioX) : fov;
            uiCamera.fieldOfView = currentFov * resRatioY;
            lobbyCamera.fieldOfView = currentFov;
        }

        /// <summary>
        /// Turning polling off takes effect at once. Turning it on goes through a coroutine that
        /// waits for the end of the frame, so OnUpdate does not poll join buttons in the same frame
        /// the menu becomes active.
        /// </summary>
        public void AssignPlayers(bool value)
        {
            if (value)
            {
                StartCoroutine(_EnablePlayerAssignment());
            }
            else
            {
                _assignPlayers = value;
            }
        }

        private IEnumerator _EnablePlayerAssignment()
        {
            yield return new WaitForEndOfFrame();
            _assignPlayers = true;
        }

        /// <summary>
        /// Waits one frame, shows the warning sign and plays the warning sound. The sign's alpha
        /// then follows warningCurve until the time of the curve's last key, after which the sign
        /// is hidden. The controller prompt shows, with empty text, only when no local player has
        /// joined.
        /// </summary>
        private IEnumerator _WarningRoutine()
        {
            yield return null;

            warningSignCvs.gameObject.SetActive(true);
            SoundManager.Play(SoundManager.UIEvent.Warning);

            float t = 0;
            float duration = warningCurve.keys[warningCurve.keys.Length - 1].time;
            if (GameManagers.Room.LocallyJoinedCount == 0)
            {
                controllerWariningText.text = string.Empty;
                controllerWarning.gameObject.SetActive(true);
            }
            else
            {
                controllerWarning.gameObject.SetActive(false);
            }

            while (t < duration)
            {
                t += Time.deltaTime;
                warningSignCvs.alpha = warningCurve.Evaluate(t);
                yield return null;
            }

            warningSignCvs.gameObject.SetActive(false);
        }

        /// <summary>
        /// Ignores ticks outside SETUP. While the awards menu is not active, it shows the countdown
        /// and hides the warning sign. The time is cut to whole seconds before formatting as
        /// minutes and seconds: 125.7 gives 02:05.
        /// </summary>
        private void OnForcedReadyTimer(float time)
        {
            if (GameManagers.Match.GetState() != MatchManager.State.SETUP)
            {
                return;
            }

            _time = time;
            if (!Menu<AwardsMenu>.Instance.IsActive)
            {
                if (time <= timerTickSound)
                {
                    SoundManager.Play(SoundManager.UIEvent.TimerTick);
                }
                timerParentPanel.gameObject.SetActive(true);
                warningSignCvs.gameObject.SetActive(false);
                timeCounter.text = string.Format("{0}:{1}", ((int)_time / 60).ToString("00"), ((int)_time % 60).ToString("00"));
            }
        }

        private void OnTimerStop()
        {
            timerParentPanel.gameObject.SetActive(false);
            timeCounter.text = "ST:OP";
        }

        /// <summary>
        /// For each slot that holds the emoting player, spawns a bubble for that emote at the
        /// slot's transform. The emote number indexes emotesConfig.emotes directly. If an earlier
        /// bubble exists, the new one is appended to it, and it becomes the newest bubble for that
        /// slot.
        /// </summary>
        private void OnPlayerEmote(IGameRoomPlayer player, int emote)
        {
            if (player == null)
            {
                return;
            }

            for (int i = 0; i < playerSlots.Length; i++)
            {
                if (playerSlots[i].Player == player)
                {
                    var speechBubble = Instantiate(speechBubblePrefab);
                    speechBubble.Setup(emotesConfig.emotes[emote], playerSlots[i].transform);

                    if (_lastSpeechBubble[playerSlots[i]] != null)
                    {
                        _lastSpeechBubble[playerSlots[i]].Append(speechBubble);
                    }

                    _lastSpeechBubble[playerSlots[i]] = speechBubble;
                }
            }
        }

        /// <summary>
        /// Only SETUP and VOTE are handled: SETUP places the room's players on the slots again, and
        /// VOTE opens map selection.
        /// </summary>
        private void _OnMatchStateChange(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.SETUP:
                    _OnMatchSetup();
                    break;

                case MatchManager.State.VOTE:
                    OnSelectMap();
                    break;
            }
        }

        private void _OnMatchSetup()
        {
            _AddExistingPlayers();
        }

        /// <summary>
        /// Replays a join for every player in the room through _OnPlayerJoin, then empties any slot
        /// whose player no longer has a slot id. After that it refreshes the buttons.
        /// </summary>
        private void _AddExistingPlayers()
        {
            if (GameManagers.Room == null)
            {
                return;
            }

            for (int i = 0, icount = GameManagers.Room.GetPlayerCount(); i < icount; i++)
            {
                IGameRoomPlayer player = GameManagers.Room.GetPlayer(i);
                _OnPlayerJoin(player.Description, player);
            }

            for (int i = 0; i < playerSlots.Length; i++)
            {
                if (playerSlots[i].Player != null && playerSlots[i].Player.SlotId == -1)
                {
                    playerSlots[i].Player = null;
                }
            }

            _RefreshButtonInteraction();
        }

        /// <summary>
        /// When leavingLocalPlayer is true, the departing local human's couch seat counts as free
        /// in availablePlayerSlots.
        /// </summary>
        private void _RefreshButtonInteraction(bool leavingLocalPlayer = false)
        {
            // Bot and shuffle controls show only for the match master with mimics off; otherwise
            // all four are hidden. A shuffle button shows when its faction has a bot in a slot
            // that is not reserved for bots. The add button shows while the room reports free
            // slots, and the remove button while any bot is present.
            if (GameManagers.Match.IsMaster() && !GameManagers.Mimics.MimicsEnabled)
            {
                int updatedBossBots = GameManagers.Room.GetSlotsCount(s => s.Slot.Faction == PlayerFaction.BOSS && !s.Slot.onlyForBots && s.player != null && s.player.IsBot() && !s.Slot.onlyForBots);
                int updatedHeroBots = GameManagers.Room.GetSlotsCount(s => s.Slot.Faction == PlayerFaction.HERO && !s.Slot.onlyForBots && s.player != null && s.player.IsBot() && !s.Slot.onlyForBots);

                if (bossShuffleButton)
                {
                    bossShuffleButton.gameObject.SetActive(updatedBossBots > 0);
                }

                if (heroShuffleButton)
                {
                    heroShuffleButton.gameObject.SetActive(updatedHeroBots > 0);
                }

                if (addBotButton)
                {
                    addBotButton.gameObject.SetActive(GameManagers.Room.AvailableSlots != 0);
                }

                if (removeBotButton)
                {
                    removeBotButton.gameObject.SetActive(GameManagers.Room.GetBotPlayerCount() != 0);
                }
            }
            else
            {
                if (bossShuffleButton)
                {
                    bossShuffleButton.gameObject.SetActive(false);
                }

                if (heroShuffleButton)
                {
                    heroShuffleButton.gameObject.SetActive(false);
                }

                if (addBotButton)
                {
                    addBotButton.gameObject.SetActive(false);
                }

                if (removeBotButton)
                {
                    removeBotButton.gameObject.SetActive(false);
                }
            }

            bool joinable;
            GameManagers.Match.IsStateJoinable(GameManagers.Match.GetStateServer(), out joinable);
            int availableBoss = joinable ? 0 : GameManagers.Room.GetSlotsCount(s => s.Slot.Faction == PlayerFaction.BOSS && (s.player == null && !s.Slot.blockedSlot && (!s.Slot.onlyForBots) || (!s.Slot.onlyForBots && s.player != null && s.player.IsBot())));
            // Counts hero slots that are empty, not blocked and not bot-only, and also
            // non-bot-only slots that hold a bot; a bot's seat counts as available.
            int availableHero = GameManagers.Room.GetSlotsCount(s => s.Slot.Faction == PlayerFaction.HERO && (s.player == null && !s.Slot.blockedSlot && (!s.Slot.onlyForBots) || (!s.Slot.onlyForBots && s.player != null && s.player.IsBot())));

            // Both modes need the match master with mimics off, and RequestCustomMode picks which
            // one, so at most one of the two button groups shows.
            bool customMode = GameManagers.Match.IsMaster() && !GameManagers.Mimics.MimicsEnabled && !GameManagers.ModeManager.RequestCustomMode;
            bool colEdMode = GameManagers.Match.IsMaster() && !GameManagers.Mimics.MimicsEnabled && GameManagers.ModeManager.RequestCustomMode;

            // The emote button shows only online and only when at least one slot is occupied.
            emotesButton.gameObject.SetActive(GameManagers.ModeManager.IsOnlineMode() && _occupiedSlotCount > 0);

            if (botsButtonRoot)
            {
                botsButtonRoot.SetActive(customMode);
            }

            if (botsButtonRoot)
            {
                botsButtonBackplane.SetActive(customMode);
            }

            if (customGameButtonRoot)
            {
                customGameButtonRoot.SetActive(colEdMode);
            }

            if (customGameButtonBackplane)
            {
                customGameButtonBackplane.SetActive(colEdMode);
            }

            // Example: with MaxCouchSize 4 and 4 locally joined players this is 0, and it is 1 if
            // one of those local humans is the one leaving.
            int availablePlayerSlots = InputManager.Instance.MaxCouchSize - GameManagers.Room.LocallyJoinedCount + (leavingLocalPlayer ? 1 : 0);

            bool heroJoined = GameManagers.Room.FindLocalPlayer(p => p.Faction == PlayerFaction.HERO && !p.IsBot()) != null;
            bool bossJoined = GameManagers.Room.FindLocalPlayer(p => p.Faction == PlayerFaction.BOSS && !p.IsBot()) != null;
            heroJoinButton.SetActive((availableHero > 0 || (bossJoined && availableHero > 0)) && (availableHero <= 0 || availablePlayerSlots != 0 || bossJoined));
            bossJoinButton.SetActive(availableBoss > 0 || (heroJoined && availableBoss > 0));
        }

        /// <summary>
        /// Ignores a null player, a player without a slot (SlotId -1) and a busy slot; otherwise it
        /// fills the slot, counts it and refreshes the buttons.
        /// </summary>
        private void _OnPlayerJoin(PlayerDescription desc, IGameRoomPlayer player)
        {
            if (player == null || player.SlotId == -1 || playerSlots[player.SlotId].IsBusy)
            {
                return;
            }

            playerSlots[player.SlotId].Player = player;

            _occupiedSlotCount++;

            _RefreshButtonInteraction();
        }

        /// <summary>
        /// A player whose SlotId is already -1 is found by searching the slots for the same
        /// reference. The handler then deactivates that slot's bubble chain from the newest bubble,
        /// empties the slot and lowers the count. The buttons are refreshed with the player's seat
        /// freed if the player was a local human.
        /// </summary>
        private void _OnPlayerLeave(IGameRoomPlayer player)
        {
            int index = -1;
            index = player.SlotId;

            if (player.SlotId == -1)
            {
                for (int i = 0; i < playerSlots.Length; i++)
                {
                    if (playerSlots[i].Player == player)
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index == -1 || playerSlots[index].IsBusy)
            {
                return;
            }

            EmoteSpeechBubble b;
            _lastSpeechBubble.TryGetValue(playerSlots[index], out b);
            if (b != null)
            {
                b.PropagateDeactivate();
            }

            playerSlots[index].Player = null;

            _occupiedSlotCount--;

            _RefreshButtonInteraction(player.IsHuman() && GameManagers.Room.IsLocal(player));
        }

        /// <summary>
        /// This guard also appears in the avatar and gadget handlers below: a player without a
        /// slot, or a busy slot, is left alone; otherwise the event goes to that slot.
        /// </summary>
        private void _OnPlayerReadyChange(IGameRoomPlayer player)
        {
            if (player.SlotId == -1 || playerSlots[player.SlotId].IsBusy)
            {
                return;
            }

            playerSlots[player.SlotId].UpdateReady();
        }

        private void _OnPlayerAvatarChange(IPlayerCharacter playerCharacter)
        {
            if (playerCharacter.RoomPlayer.SlotId == -1 || playerSlots[playerCharacter.RoomPlayer.SlotId].IsBusy)
            {
                return;
            }

            playerSlots[playerCharacter.RoomPlayer.SlotId].UpdateAvatar();
        }

        private void _OnPlayerGadgetChange(IPlayerCharacter playerCharacter)
        {
            if (playerCharacter.RoomPlayer.SlotId == -1 || playerSlots[playerCharacter.RoomPlayer.SlotId].IsBusy)
            {
                return;
            }

            playerSlots[playerCharacter.RoomPlayer.SlotId].UpdateGadget();
        }

        /// <summary>
        /// Both slots are cleared before either is filled again, so each slot's setter runs its
        /// reset path before it receives the swapped player.
        /// </summary>
        private void _OnSlotSwap(GameRoom.PlayerSlot fromSlot, GameRoom.PlayerSlot toSlot)
        {
            playerSlots[fromSlot.id].Player = null;
            playerSlots[toSlot.id].Player = null;

            playerSlots[fromSlot.id].Player = fromSlot.player;
            playerSlots[toSlot.id].Player = toSlot.player;
        }

        /// <summary>
        /// Every slot that holds the replaced player takes the new one; the occupied count does not
        /// change.
        /// </summary>
        private void _OnPlayerReplace(IGameRoomPlayer player, IGameRoomPlayer overlappingPlayer)
        {
            for (int i = 0; i < playerSlots.Length; i++)
            {
                if (playerSlots[i].Player == player)
                {
                    playerSlots[i].Player = overlappingPlayer;
                }
            }
        }

        //Buttons
        public void OnBotsMenu()
        {
            SimpleMenu<BotsMenu>.Show();
        }

        public void OnInvite()
        {
            SimpleMenu<InviteMenu>.Show();
        }

        /// <summary>
        /// Uses the first Rewired player that has a mouse and matches it to a local room player by
        /// local id. If that player has not joined, no menu opens.
        /// </summary>
        public void OnEmote()
        {
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                if (ReInput.players.Players[i].controllers.hasMouse)
                {
                    IGameRoomPlayer p = GameManagers.Room.FindLocalPlayer(p2 => p2.Description.localId == ReInput.players.Players[i].id);
                    if (p == null)
                    {
                        return;
                    }

                    SimpleMenu<EmotesMenu>.Show();
                    Menu<EmotesMenu>.Instance.SelfSetup(p);
                    return;
                }
            }
        }

        /// <summary>
        /// The faction comes from a button as an int. Any value other than BOSS adds a hero bot.
        /// </summary>
        public void AddBot(int faction)
        {
            if ((PlayerFaction)faction == PlayerFaction.BOSS)
            {
                LobbyMenuManager.AddRandomBossBot();
            }
            else
            {
                LobbyMenuManager.AddRandomHeroBot();
            }
        }

        public void RemoveBots(int faction)
        {
            (MenuManager.Instance as LobbyMenuManager).RemoveBots(faction);
        }

        public void OnBossInfo()
        {
            // Takes the first boss-faction slot; the cast gives null if that slot is not a
            // LobbyBossPlayerSlot.
            var bossSlot = System.Array.Find(playerSlots, x => x.PlayerFaction == PlayerFaction.BOSS);
            BossInfoMenu.Show(bossSlot as LobbyBossPlayerSlot);
        }

        public void OnCustomGameOptions()
        {
            SimpleMenu<CustomGameMenu>.Show();
        }

        public void OnPause()
        {
            SimpleMenu<LobbyPauseMenu>.Show();
        }

        public void OnSelectMap()
        {
            SimpleMenu<MapSelectionMenu>.Show();
        }

        /// <summary>
        /// Every Rewired player that has a mouse is asked to join the hero side, and
        /// OnJoinBossMouse does the same for the boss side.
        /// </summary>
        public void OnJoinHeroMouse()
        {
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                if (ReInput.players.Players[i].controllers.hasMouse)
                {
                    (MenuManager.Instance as LobbyMenuManager).AssignNextPlayer(i, PlayerFaction.HERO);
                }
            }
        }

        public void OnJoinBossMouse()
        {
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                if (ReInput.players.Players[i].controllers.hasMouse)
                {
                    (MenuManager.Instance as LobbyMenuManager).AssignNextPlayer(i, PlayerFaction.BOSS);
                }
            }
        }
    }
}
