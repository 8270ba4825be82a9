/*
 * Drives a mimic player's avatar and gadget picks during match setup, using the tunables set on
 * this asset. GetAction builds one ChangeCharacterAction per mimic. Its Initialise hooks it to the
 * mimic update tick, match state changes, room events and human character changes, and Dispose
 * removes the same hooks. Each time setup begins, or this mimic joins a room, Reset rolls how many
 * avatar and gadget changes to make. The odds depend on whether the mimic's faction won and
 * whether it is BOSS. Run then makes those changes at most one per update, avatar changes first
 * and gadget changes after, and once patience runs out it changes only while a human is also
 * changing.
 */
using TalviNix.Progression;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix.Mimics
{
    [CreateAssetMenu(fileName = "PlayerMimicBehaviorChangeCharacter", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorChangeCharacter")]
    public class PlayerMimicBehaviorChangeCharacter : PlayerMimicBehaviorBase
    {
        [Header("General parameters")]
        public float setupWaitTimeMin;
        public float setupWaitTimeMax;
        public float actionMinDelay;
        public float actionMaxDelay;
        public float patienceMin;
        public float patienceMax;
        [Header("Avatar change")]
        [Range(0,1)]
        public float changeAvatarChanceWinBoss;
        [Range(0, 1)]
        public float changeAvatarChanceLossBoss;
        [Range(0, 1)]
        public float changeAvatarChanceWinHero;
        [Range(0, 1)]
        public float changeAvatarChanceLossHero;
        /// <summary>
        /// The int overload of Random.Range excludes the max, so min 1 and max 4 give 1, 2 or 3
        /// avatar changes in a setup.
        /// </summary>
        public int changeAvatarActionsMin;
        public int changeAvatarActionsMax;
        /// <summary>
        /// Length of the window after a human's avatar change in which the mimic may still change
        /// avatar once its patience has run out. The length is rolled again on every human avatar
        /// change.
        /// </summary>
        public float waitForHumanAvatarMin;
        public float waitForHumanAvatarMax;
        [Range(0, 1)]
        [Header("Gadget change")]
        public float changeGadgetChance = 0.2f;
        public int changeGadgetActionsMin;
        public int changeGadgetActionsMax;
        /// <summary>
        /// Same window as the avatar one, but timed from the last human gadget change.
        /// </summary>
        public float waitForHumanGadgetMin;
        public float waitForHumanGadgetMax;

        /// <summary>
        /// Per-mimic runtime state, subscribed to game events from Initialise until Dispose.
        /// </summary>
        public class ChangeCharacterAction : PlayerActionBase
        {
            private MimicPlayerData _mimicPlayer;
            private PlayerMimicBehaviorChangeCharacter _behaviorData;
            private float _setupFirstActionDelay;
            private float _waitForHumanAvatarChoiceDelay;
            private float _waitForHumanGadgetChoiceDelay;
            private float _currentActionDelay;
            /// <summary>
            /// Start of the patience clock: set when setup begins, and pushed forward by Run while
            /// the lobby menu is not shown.
            /// </summary>
            private float _setupStartedTime;
            /// <summary>
            /// Time of the last avatar or gadget change by any human player, read by Run only after
            /// patience has expired.
            /// </summary>
            private float _lastHumanAvatarChangeTime;
            private float _lastHumanGadgetChangeTime;
            /// <summary>
            /// Together with _currentActionDelay, this spaces the mimic's changes so that at most
            /// one happens per delay span.
            /// </summary>
            private float _lastActionTime;
            /// <summary>
            /// Changes still to make this setup. Run decrements them, and a count at zero or below
            /// moves the pick phase on.
            /// </summary>
            private int _gadgetActionsRemaining;
            private int _avatarActionsRemaining;
            private float _currentPatience;
            /// <summary>
            /// Ready flag of whichever human most recently changed ready state.
            /// </summary>
            private bool _humanReady;

            /// <summary>
            /// Phases follow declaration order and Run advances them with ++. The ready phase has
            /// no case in Run, so nothing more happens until Reset sets the phase back to avatar.
            /// </summary>
            private enum PickPhase
            {
                avatar, gadget, ready
            }

            private PickPhase _pickPhase;
            private FactionAvatar _fa;

            public void RefreshActionDelay()
            {
                _currentActionDelay = Random.Range(_behaviorData.patienceMin, _behaviorData.patienceMax);
            }

            public ChangeCharacterAction(PlayerMimicBehaviorChangeCharacter behavior) : base(behavior)
            {
                _behaviorData = behavior;
            }

            /// <summary>
            /// Every subscription here has a matching removal in Dispose. Without it, a discarded
            /// action would keep reacting to events.
            /// </summary>
            public override void Initialise(MimicPlayerData mimicPlayerData)
            {
                _mimicPlayer = mimicPlayerData;
                GameManagers.Mimics.OnMimicPlayerUpdate += Run;
                // Dispose is itself a handler, so disposing the mimics unhooks every subscription,
                // including this one.
                GameManagers.Mimics.OnDisposeMimics += Dispose;
                GameManagers.Match.OnStateChanged += Match_OnStateChanged;
                GameManagers.Room.OnPlayerReadyChange += Room_OnPlayerReadyChange;
                GameManagers.Characters.RegisterAvatarChangeCallback(Characters_AvatarChange);
                GameManagers.Characters.RegisterGadgetChangeCallback(Characters_GadgetChange);
                GameManagers.Room.OnPlayerJoin += Room_OnPlayerJoin;
            }

            public void Dispose()
            {
                GameManagers.Mimics.OnMimicPlayerUpdate -= Run;
                GameManagers.Mimics.OnDisposeMimics -= Dispose;
                GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
                GameManagers.Room.OnPlayerReadyChange -= Room_OnPlayerReadyChange;
                GameManagers.Characters.UnregisterAvatarChangeCallback(Characters_AvatarChange);
                GameManagers.Characters.UnregisterGadgetChangeCallback(Characters_GadgetChange);
                GameManagers.Room.OnPlayerJoin -= Room_OnPlayerJoin;
            }

            /// <summary>
            /// Re-rolls the plan when this mimic takes a room slot, because Reset returns early
            /// while it has none.
            /// </summary>
            private void Room_OnPlayerJoin(PlayerDescription desc, IGameRoomPlayer player)
            {
                if(desc == _mimicPlayer.Description)
                {
                    Reset();
                }
            }

            private void Room_OnPlayerReadyChange(IGameRoomPlayer player)
            {
                if (player != null && player.IsHuman())
                {
                    _humanReady = player.IsReady;
                }
            }

            private void Characters_AvatarChange(IPlayerCharacter playerCharacter)
            {
                if (playerCharacter != null && playerCharacter.RoomPlayer.IsHuman())
                {
                    _lastHumanAvatarChangeTime = Time.time;
                    // Each human change restarts the window with a newly rolled length. A change
                    // at t=40 with a roll of 6 lets the mimic keep changing until t=46, even after
                    // patience has expired.
                    _waitForHumanAvatarChoiceDelay = Random.Range(_behaviorData.waitForHumanAvatarMin, _behaviorData.waitForHumanAvatarMax);
                }
            }

            private void Characters_GadgetChange(IPlayerCharacter playerCharacter)
            {
                if (playerCharacter != null && playerCharacter.RoomPlayer.IsHuman())
                {
                    _lastHumanGadgetChangeTime = Time.time;
                    _waitForHumanGadgetChoiceDelay = Random.Range(_behaviorData.waitForHumanGadgetMin, _behaviorData.waitForHumanGadgetMax);
                }
            }

            private void Match_OnStateChanged(MatchManager.State state)
            {
                if (state == MatchManager.State.SETUP)
                {
                    // Phase and clock are set before calling Reset, which returns early without a
                    // room player, so both are reset even then.
                    _pickPhase = PickPhase.avatar;
                    _setupStartedTime = Time.time;
                    Reset();
                }
            }

            public void Reset()
            {
                // Without a room player there is no faction on which to base the odds.
                if (_mimicPlayer.RoomPlayer == null)
                {
                    return;
                }
                _pickPhase = PickPhase.avatar;

                _setupFirstActionDelay = Random.Range(_behaviorData.setupWaitTimeMin, _behaviorData.setupWaitTimeMax);
                // Patience is measured from _setupStartedTime.
                _currentPatience = Random.Range(_behaviorData.patienceMin, _behaviorData.patienceMax);
                _waitForHumanAvatarChoiceDelay = Random.Range(_behaviorData.waitForHumanAvatarMin, _behaviorData.waitForHumanAvatarMax);
                _waitForHumanGadgetChoiceDelay = Random.Range(_behaviorData.waitForHumanGadgetMin, _behaviorData.waitForHumanGadgetMax);

                // Odds come from a two-by-two choice: winning or losing faction, and BOSS or not.
                PlayerFaction winFaction = GameManagers.Match.Mode.GetWinningFaction();
                if(_mimicPlayer.RoomPlayer.Faction == winFaction)
                {
                    if(Random.value < (_mimicPlayer.RoomPlayer.Faction == PlayerFaction.BOSS ? _behaviorData.changeAvatarChanceWinBoss : _behaviorData.changeAvatarChanceWinHero))
                    {
                        _avatarActionsRemaining = Random.Range(_behaviorData.changeAvatarActionsMin, _behaviorData.changeAvatarActionsMax);
                    }
                    if (_mimicPlayer.RoomPlayer.Faction != PlayerFaction.BOSS && Random.value < _behaviorData.changeGadgetChance)
                    {
                        _gadgetActionsRemaining = Random.Range(_behaviorData.changeGadgetActionsMin, _behaviorData.changeGadgetActionsMax);
                    }
                }
                else
                {
                    if (Random.value < (_mimicPlayer.RoomPlayer.Faction == PlayerFaction.BOSS ? _behaviorData.changeAvatarChanceLossBoss : _behaviorData.changeAvatarChanceLossHero))
                    {
                        _avatarActionsRemaining = Random.Range(_behaviorData.changeAvatarActionsMin, _behaviorData.changeAvatarActionsMax);
                    }
                    if (_mimicPlayer.RoomPlayer.Faction != PlayerFaction.BOSS && Random.value < _behaviorData.changeGadgetChance)
                    {
                        _gadgetActionsRemaining = Random.Range(_behaviorData.changeGadgetActionsMin, _behaviorData.changeGadgetActionsMax);
                    }
                }
            }

            public void Run()
            {
                // Each guard below keeps the mimic idle: outside server setup, without a room
                // slot, or once it is ready.
                if(GameManagers.Match.GetStateServer() != MatchManager.State.SETUP)
                {
                    return;
                }
                if (_mimicPlayer.RoomPlayer == null)
                {
                    return;
                }
                if (_mimicPlayer.RoomPlayer.IsReady)
                {
                    return;
                }
                // While the lobby menu is absent, the patience clock keeps being moved to now, so
                // patience counts from when the lobby appears.
                if (Menu<LobbyMenu>.Instance == null)
                {
                    _setupStartedTime = Time.time;
                    return;
                }

                if (Time.time - _lastActionTime < _currentActionDelay)
                {
                    return;
                }

                switch (_pickPhase)
                {
                    case PickPhase.avatar:
                        if (_avatarActionsRemaining <= 0)
                        {
                            // The phase advance uses up this update; the next phase is handled on
                            // the following one.
                            _pickPhase++;
                            return;
                        }
                        // Before patience expires, or while the human is ready, the mimic changes
                        // freely. After that it changes only inside a human's window. Example:
                        // patience 8, setup at t=100, now t=110. A human change at t=107 with a 5
                        // s window (110-107=3, under 5) lets it act. A change at t=103 (7, over 5)
                        // makes it wait.
                        if (Time.time - _setupStartedTime > _currentPatience && !_humanReady)
                        {
                            if (Time.time - _lastHumanAvatarChangeTime > _waitForHumanAvatarChoiceDelay)
                            {
                                return;
                            }
                        }
                        ChangeAvatar();
                        _avatarActionsRemaining--;
                        break;
                    case PickPhase.gadget:
                        if (_gadgetActionsRemaining <= 0)
                        {
                            _pickPhase++;
                            return;
                        }
                        // Same patience rule as the avatar phase, timed from the last human gadget
                        // change.
                        if (Time.time - _setupStartedTime > _currentPatience && !_humanReady)
                        {
                            if (Time.time - _lastHumanGadgetChangeTime > _waitForHumanGadgetChoiceDelay)
                            {
                                return;
                            }
                        }
                        ChangeGadget();
                        _gadgetActionsRemaining--;
                        break;
                }
            }

            public void ChangeGadget()
            {
                // The timestamp is taken before the guards, so the action delay restarts even when
                // no change is made.
                _lastActionTime = Time.time;
                if (_mimicPlayer.RoomPlayer == null)
                {
                    return;
                }
                // Acts only once the character manager returns a character for this room player.
                if (GameManagers.Characters.GetPlayerCharacter(_mimicPlayer.RoomPlayer) != null)
                {
                    // The flag passed is true for about three rolls in four.
                    GameManagers.Characters.ChangeGadget(_mimicPlayer.RoomPlayer, Random.value > 0.25f);
                }
            }

            public void ChangeAvatar()
            {
                _lastActionTime = Time.time;
                if (_mimicPlayer.RoomPlayer == null)
                {
                    return;
                }
                if (GameManagers.Characters.GetPlayerCharacter(_mimicPlayer.RoomPlayer) != null)
                {
                    // The customization lookup is passed as a delegate, not as a computed config.
                    GameManagers.Characters.ChangeAvatar(_mimicPlayer.RoomPlayer, Random.value > 0.25f, _mimicPlayer.Customization.GetCustomizationConfig);
                }
            }
        }

        public override bool ForHostOnly()
        {
            return false;
        }

        public override bool IsUnique()
        {
            return false;
        }

        /// <summary>
        /// Each call creates and hooks up a separate action, so one behavior asset can drive
        /// several mimics.
        /// </summary>
        public override PlayerActionBase GetAction(MimicPlayerData mimicPlayerData)
        {
            ChangeCharacterAction action = new ChangeCharacterAction(this);
            action.Initialise(mimicPlayerData);
            return action;
        }
    }
}
