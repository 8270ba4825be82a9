/*
 * Runs the map-vote screen: it shows up to four map options as 3D thumbnails with modifier icons,
 * collects votes from local players by gamepad directions or mouse buttons, and displays each
 * voter's icon on the ballot of their chosen map. OnActivate starts CountdownRoutine, which waits
 * until the match mode has published its map options, then builds the voter list and thumbnails
 * and polls input every frame while voting runs. Votes are never stored here directly: input sends
 * them to the room through SetPlayerVote, and the room's OnPlayerVoteChange event moves the icons.
 * Voting ends when the match reports the selected map through the map-select callbacks, and
 * OnDisable undoes the event subscriptions, icons and cameras.
 */
using TalviNix.Gameplay;
using TalviNix.UI;
using TalviNix.Utils;
using TalviNix.Assets;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using TMPro;
using System.Collections.Generic;
using System.Collections;

namespace TalviNix
{
    public class MapSelectionMenu : SimpleMenu<MapSelectionMenu>
    {
        [Header("References")]
        public TMP_Text timerText;
        /// <summary>
        /// Header text for the screen; nothing in this class reads or writes it.
        /// </summary>
        public TextMeshProUGUI selectMapTextTPro;
        /// <summary>
        /// One camera per thumbnail slot; each is enabled only when its slot has a map.
        /// </summary>
        public Camera mapCamera_LeftUp;
        public Camera mapCamera_LeftDown;
        public Camera mapCamera_RightUp;
        public Camera mapCamera_RightDown;
        /// <summary>
        /// UI camera whose starting pose is captured in Awake and restored on every activation.
        /// </summary>
        public Camera localUIcam;
        public Transform leftUpMapPosition;
        public Transform leftDownMapPosition;
        public Transform rightUpMapPosition;
        public Transform rightDownMapPosition;
        public Button upLeftButton;
        public Button upRightButton;
        public Button downLeftButton;
        public Button downRightButton;
        public AnimatorEventReceiver eventReciver;
        /// <summary>
        /// Ballot containers; a voter's icon is reparented under the ballot of the option they
        /// voted for.
        /// </summary>
        public RectTransform leftUpBalot;
        public RectTransform leftDownBalot;
        public RectTransform rightUpBalot;
        public RectTransform rightDownBalot;
        public Image modifierPrefab;
        public RectTransform leftUpModifiersParent;
        public RectTransform leftDownModifiersParent;
        public RectTransform rightUpModifiersParent;
        public RectTransform rightDownModifiersParent;
        /// <summary>
        /// Icon templates kept inactive in the scene; each voter gets a random copy of one, boss
        /// players from bossIcons and the rest from vikingIcons.
        /// </summary>
        public GameObject[] vikingIcons;
        public GameObject[] bossIcons;
        /// <summary>
        /// Table from modifier flag to icon; _FindModifiersData scans all of it for each thumbnail.
        /// </summary>
        public MapModifierData[] mapModifiers;
        [System.Serializable]
        public struct MapModifierData
        {
            public MapModifiers modifier;
            public Sprite icon;
        }

        /// <summary>
        /// activateAction runs when voting begins; it is stopped and deactivateAction is run in
        /// OnDisable.
        /// </summary>
        [Header("Actions")]
        public Action activateAction;
        public Action deactivateAction;
        /// <summary>
        /// One result action per slot; _OnMapVoteResults runs the one whose slot holds the winning
        /// scene.
        /// </summary>
        public Action leftUpResult;
        public Action leftDownResult;
        public Action rightUpResult;
        public Action rightDownResult;

        [Header("Input")]
        public string voteRightButton = "UIPlayerRight";
        public string voteLeftButton = "UIPlayerLeft";
        public string voteUpButton = "UIPlayerUp";
        public string voteDownButton = "UIPlayerDown";
        public string voteWidrawVutton = "UIPlayerBack";

        [Header("Map Tabs")]
        public GameObject vote_0;
        public GameObject vote_1;
        public GameObject vote_2;
        public GameObject vote_3;

        private GameObject _mapThumbnail_UpLeft;
        private GameObject _mapThumbnail_DownLeft;
        private GameObject _mapThumbnail_UpRight;
        private GameObject _mapThumbnail_DownRight;

        /// <summary>
        /// Scene indices of the maps in each slot, or -1 when the slot is empty; these are the
        /// values the match reports as the result.
        /// </summary>
        private int _leftUpSceneIdx   = -1;
        private int _leftDownSceneIdx = -1;
        private int _rightUpSceneIdx  = -1;
        private int _rightDownSceneIdx= -1;
        private int _votingResult     = -1;

        /// <summary>
        /// Null until first needed; built lazily by GenerateVotersLists and reset to null in
        /// OnDisable so the next activation rebuilds it.
        /// </summary>
        private List<Vote> _votes;

        private List<Image> _allModifiersIcons;


        /// <summary>
        /// Local vote state; its numbers differ from the room's vote values (room 1 is RIGHT_UP
        /// while enum 1 is LEFT_UP), so the switch in _OnPlayerVoteChange does the mapping.
        /// </summary>
        private enum VoteOption
        {
            NONE = 0,
            LEFT_UP = 1,
            LEFT_DOWN = 3,
            RIGHT_UP = 2,
            RIGHT_DOWN = 4,
        }

        /// <summary>
        /// Per-player entry; inputPlayer is only set for local human players, so remote players
        /// appear on the ballots but are never polled for input.
        /// </summary>
        private class Vote
        {
            public IGameRoomPlayer roomPlayer;
            public VoteOption option;
            public Player inputPlayer;
            public GameObject uiObject;
        }

        private bool _votingIsRunning;
        private bool _anyNeutralVote;
        /// <summary>
        /// Latest countdown seconds from the match timer, formatted into timerText each frame.
        /// </summary>
        private float _time;

        private Vector3 _initCamPos;
        private Quaternion _initCamRot;

        private Coroutine _countDownRoutine;

        protected override void Awake()
        {
            base.Awake();

            // Templates are hidden so that only instantiated copies appear on the ballots.
            for(int i = 0; i < vikingIcons.Length; i++)
            {
                vikingIcons[i].SetActive(false);
            }

            for(int i = 0; i < bossIcons.Length; i++)
            {
                bossIcons[i].SetActive(false);
            }

            _initCamPos = localUIcam.transform.position;
            _initCamRot = localUIcam.transform.rotation;

            _allModifiersIcons  = new List<Image>();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            mapCamera_LeftUp.enabled =false;
            mapCamera_LeftDown.enabled =false;
            mapCamera_RightDown.enabled =false;
            mapCamera_RightUp.enabled =false;

            vote_0.SetActive(false);
            vote_1.SetActive(false);
            vote_2.SetActive(false);
            vote_3.SetActive(false);

            // Restores the UI camera pose captured in Awake, since the camera may have been moved
            // while the screen was away.
            localUIcam.transform.SetPositionAndRotation(_initCamPos, _initCamRot);

            // Stops a routine left over from an earlier activation so only one countdown polls
            // input at a time.
            if (_countDownRoutine != null)
            {
                StopCoroutine(_countDownRoutine);
            }

            _countDownRoutine = StartCoroutine(CountdownRoutine());

            // These subscriptions are removed in OnDisable; activating again without a disable in
            // between would subscribe twice.
            GameManagers.Room.OnPlayerVoteChange += _OnPlayerVoteChange;
            GameManagers.Match.Timer.OnSecondsTickCountdown += _OnTimerTick;
            GameManagers.Match.AddMapSelectCallback(_OnSelectMap);

            // Walks backwards over the modifier icons created by earlier thumbnail builds.
            for(int i = _allModifiersIcons.Count - 1; i >= 0; i--)
            {
                Destroy(_allModifiersIcons[i]);
            }

        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

        }

        /// <summary>
        /// Handles the room's vote event for any player, local or remote, and moves that player's
        /// icon to match player.Vote: -1 withdraws, 0 left-up, 1 right-up, 2 left-down, 3
        /// right-down.
        /// </summary>
        private void _OnPlayerVoteChange(IGameRoomPlayer player)
        {
            // Events that arrive outside the VOTE state are ignored.
            if (GameManagers.Match.GetState() != MatchManager.State.VOTE)
            {
                return;
            }

            if (_votes == null)
            {
                GenerateVotersLists();
            }

            // Bots are not in the list, so their vote changes find no entry and are skipped.
            Vote vote = _votes.Find(v => v.roomPlayer == player);

            if (vote != null)
            {
                vote.uiObject.SetActive(false);
                // Icons are parented with worldPositionStays false so they take the ballot's
                // layout, not their old world position; cases 0 and 1 play Vote_Left and cases 2
                // and 3 play Vote_Right.
                switch(player.Vote)
                {
                    case -1:
                        SoundManager.Play(SoundManager.UIEvent.Back);
                        vote.option = VoteOption.NONE;
                        if (vote.uiObject)
                        {
                            vote.uiObject.SetActive(false);
                        }

                        break;
                    case 0:
                        SoundManager.Play(SoundManager.UIEvent.Vote_Left);
                        vote.option = VoteOption.LEFT_UP;
                        if (vote.uiObject)
                        {
                            vote.uiObject.SetActive(true);
                            vote.uiObject.transform.SetParent(leftUpBalot, false);
                        }
                        break;
                    case 1:
                        SoundManager.Play(SoundManager.UIEvent.Vote_Left);
                        vote.option = VoteOption.RIGHT_UP;
                        if (vote.uiObject)
                        {
                            vote.uiObject.SetActive(true);
                            vote.uiObject.transform.SetParent(rightUpBalot, false);
                        }
                        break;
                    case 2:
                        SoundManager.Play(SoundManager.UIEvent.Vote_Right);
                        vote.option = VoteOption.LEFT_DOWN;
                        if (vote.uiObject)
                        {
                            vote.uiObject.SetActive(true);
                            vote.uiObject.transform.SetParent(leftDownBalot, false);
                        }
                        break;
                    case 3:
                        SoundManager.Play(SoundManager.UIEvent.Vote_Right);
                        vote.option = VoteOption.RIGHT_DOWN;
                        if (vote.uiObject)
                        {
                            vote.uiObject.SetActive(true);
                            vote.uiObject.transform.SetParent(rightDownBalot, false);
                        }
                        break;
                }

                // Reparenting can leave a depth offset, so the local z is zeroed to keep the icon
                // in the ballot's plane.
                vote.uiObject.transform.localPosition = vote.uiObject.transform.localPosition.WithZ(0);
            }
        }

        /// <summary>
        /// Mouse handler for the left-up map: each local human voter whose Rewired player has a
        /// mouse sends room vote 0; the visual change follows through the room event.
        /// </summary>
        public void BtnVoteLeftUp()
        {
            if (!_votingIsRunning)
            {
                return;
            }

            if (_votes == null)
            {
                GenerateVotersLists();
            }

            for (int i = 0; i < _votes.Count; i++)
            {
                if (_votes[i].inputPlayer != null && _votes[i].inputPlayer.controllers.hasMouse)
                {
                    if (_votes[i].option != VoteOption.LEFT_UP || _votes[i].option == 0)
                    {
                        if (_votes[i].roomPlayer.IsHuman())
                        {
                            GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mouse handler for the right-up map: sends room vote 1 for each local human voter with a
        /// mouse.
        /// </summary>
        public void BtnVoteRightUp()
        {
            if (!_votingIsRunning)
            {
                return;
            }

            if (_votes == null)
            {
                GenerateVotersLists();
            }

            for (int i = 0; i < _votes.Count; i++)
            {
                if (_votes[i].inputPlayer != null && _votes[i].inputPlayer.controllers.hasMouse)
                {
                    if (_votes[i].option != VoteOption.RIGHT_UP || _votes[i].option == 0)
                    {
                        if (_votes[i].roomPlayer.IsHuman())
                        {
                            GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mouse handler for the left-down map: sends room vote 2 for each local human voter with a
        /// mouse.
        /// </summary>
        public void BtnVoteLeftDown()
        {
            if (!_votingIsRunning)
            {
                return;
            }

            if (_votes == null)
            {
                GenerateVotersLists();
            }

            for (int i = 0; i < _votes.Count; i++)
            {
                if (_votes[i].inputPlayer != null && _votes[i].inputPlayer.controllers.hasMouse)
                {
                    if (_votes[i].option != VoteOption.LEFT_DOWN || _votes[i].option == 0)
                    {
                        if (_votes[i].roomPlayer.IsHuman())
                        {
                            GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mouse handler for the right-down map: sends room vote 3 for each local human voter with
        /// a mouse.
        /// </summary>
        public void BtnVoteRightDown()
        {
            if (!_votingIsRunning)
            {
                return;
            }

            if (_votes == null)
            {
                GenerateVotersLists();
            }

            for (int i = 0; i < _votes.Count; i++)
            {
                if (_votes[i].inputPlayer != null && _votes[i].inputPlayer.controllers.hasMouse)
                {
                    if (_votes[i].option != VoteOption.RIGHT_DOWN || _votes[i].option == 0)
                    {
                        if (_votes[i].roomPlayer.IsHuman())
                        {
                            GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 3);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Polls each locally controlled voter once per frame from CountdownRoutine and turns
        /// direction presses into room votes, moving within the 2x2 grid and skipping empty slots.
        /// Example: a voter with no vote pressing up goes to left-up when it has a map, else to
        /// right-up.
        /// </summary>
        private void UpdateVoting()
        {
            for (int i = 0; i < _votes.Count; i++)
            {
                if (_votes[i].inputPlayer != null)
                {
                    // When an entry that has an input player is not human, all later entries are
                    // skipped for this frame.
                    if (!_votes[i].roomPlayer.IsHuman())
                    {
                        return;
                    }

                    // Up and down are checked separately from the left/right/withdraw chain, so
                    // one frame can send both a vertical and a horizontal vote.
                    if (_votes[i].inputPlayer.GetButtonDown(voteUpButton))
                    {
                        if (_votes[i].option != VoteOption.LEFT_UP || _votes[i].option != VoteOption.RIGHT_UP)
                        {
                            // From left-down or no vote, up targets left-up; from right-down, it
                            // targets right-up.
                            if ((_votes[i].option == VoteOption.LEFT_DOWN || _votes[i].option == 0) &&
                                _leftUpSceneIdx != -1)
                            {
                                GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 0);
                            }
                            else if ((_votes[i].option == VoteOption.RIGHT_DOWN || _votes[i].option == 0) &&
                                _rightUpSceneIdx != -1)
                            {
                                GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 1);
                            }
                        }
                    }

                    if (_votes[i].inputPlayer.GetButtonDown(voteDownButton))
                    {
                        if (_votes[i].option != VoteOption.RIGHT_DOWN || _votes[i].option != VoteOption.LEFT_DOWN)
                        {
                            // From left-up or no vote, down targets left-down; from right-up, it
                            // targets right-down.
                            if ((_votes[i].option == VoteOption.LEFT_UP || _votes[i].option == 0) &&
                                _leftDownSceneIdx != -1)
                            {
                                GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 2);
                            }
                            else if ((_votes[i].option == VoteOption.RIGHT_UP || _votes[i].option == 0) &&
                                _rightDownSceneIdx != -1)
                            {
                                GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 3);
                            }
                        }
                    }

                    if (_votes[i].inputPlayer.GetButtonDown(voteLeftButton))
                    {
                        if (_votes[i].option != VoteOption.LEFT_UP || _votes[i].option != VoteOption.LEFT_DOWN)
                        {
                            // From right-up or no vote, left targets left-up; from right-down, it
                            // targets left-down.
                            if ((_votes[i].option == VoteOption.RIGHT_UP || _votes[i].option == 0) &&
                                _leftUpSceneIdx != -1)
                            {
                                GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 0);
                            }
                            else if ((_votes[i].option == VoteOption.RIGHT_DOWN || _votes[i].option == 0) &&
                                _leftDownSceneIdx != -1)
                            {
                                GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 2);
                            }
                        }
                    }

                    else if (_votes[i].inputPlayer.GetButtonDown(voteRightButton))
                    {
                        if (_votes[i].option != VoteOption.RIGHT_UP || _votes[i].option != VoteOption.RIGHT_DOWN) 
                        {
                            // From left-up or no vote, right targets right-up; from left-down, it
                            // targets right-down.
                            if ((_votes[i].option == VoteOption.LEFT_UP || _votes[i].option == 0) && 
                                _rightUpSceneIdx != -1)
                            {
                                GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 1);
                            }
                            else if ((_votes[i].option == VoteOption.LEFT_DOWN || _votes[i].option == 0) &&
                                _rightDownSceneIdx != -1)
                            {
                                GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, 3);
                            }
                        }
                    }

                    else if (_votes[i].inputPlayer.GetButtonDown(voteWidrawVutton) && _votes[i].option != 0)
                    {
                        SoundManager.Play(SoundManager.UIEvent.Back);
                        GameManagers.Room.SetPlayerVote(_votes[i].roomPlayer, -1);                        
                    }
                }
            }
        }

        /// <summary>
        /// Tears down everything OnActivate and CountdownRoutine set up, so that activating again
        /// starts from a fresh voter list and camera state.
        /// </summary>
        void OnDisable()
        {
            activateAction.Stop();
            deactivateAction.Run();

            // The managers are null-checked because they may already be gone during scene
            // teardown.
            if (GameManagers.Room != null)
            {
                GameManagers.Room.OnPlayerVoteChange -= _OnPlayerVoteChange;
            }

            if (GameManagers.Match != null)
            {
                GameManagers.Match.Timer.OnSecondsTickCountdown -= _OnTimerTick;
                GameManagers.Match.RemoveMapSelectCallback(_OnSelectMap);
                // _OnMapVoteResults is also removed here because it is only removed by itself once
                // a result arrives; without this it would stay registered after leaving early.
                GameManagers.Match.RemoveMapSelectCallback(_OnMapVoteResults);
            }

            for(int i = 0; i < vikingIcons.Length; i++)
            {
                vikingIcons[i].SetActive(false);
            }

            for(int i = 0; i < bossIcons.Length; i++)
            {
                bossIcons[i].SetActive(false);
            }

            // Ends the loop in CountdownRoutine if it is still running.
            _votingIsRunning = false;

            if (_votes != null)
            {
                for (int i = 0; i < _votes.Count; i++)
                {
                    if (_votes[i].uiObject != null) { Destroy(_votes[i].uiObject); }
                }
                _votes = null;
            }

            mapCamera_LeftUp.enabled =false;
            mapCamera_LeftDown.enabled =false;
            mapCamera_RightDown.enabled =false;
            mapCamera_RightUp.enabled =false;

            // Gives rendering back to the lobby cameras that CountdownRoutine switched off.
            if (Menu<LobbyMenu>.Instance != null)
            {
                if (Menu<LobbyMenu>.Instance.lobbyCamera != null)
                {
                    Menu<LobbyMenu>.Instance.lobbyCamera.enabled = true;
                }

                if (Menu<LobbyMenu>.Instance.uiCamera != null)
                {
                    Menu<LobbyMenu>.Instance.uiCamera.enabled = true;
                }
            }
            
            InputManager.Instance.SetUIControl(-1);
        }
        public override void OnDeactivate()
        {
            base.OnDeactivate();
        }
        /// <summary>
        /// Creates one Vote for each non-bot room player, with a hidden, tinted icon parked under
        /// the left-down ballot until that player votes. The four mouse buttons are enabled only
        /// when at least one local voter's Rewired player has a mouse.
        /// </summary>
        public void GenerateVotersLists()
        {
            _votes = new List<Vote>();

            bool allButtonsInteractable = false;

            for (int i = 0; i < GameManagers.Room.GetPlayerCount(true); i++)
            {
                var player = GameManagers.Room.GetPlayer(i);

                if (player != null)
                {
                    if (player.IsBot())
                    {
                        continue;
                    }
                    
                    Vote vote = new Vote
                    {
                        option      = VoteOption.NONE,
                        inputPlayer = (GameManagers.Room.IsLocal(player) && player.IsHuman()) ? ReInput.players.GetPlayer(player.Description.localId) : null,
                        roomPlayer  = player,
                        uiObject    = Instantiate((player.Faction == PlayerFaction.BOSS) ? 
                                        bossIcons[UnityEngine.Random.Range(0,bossIcons.Length)] : 
                                        vikingIcons[UnityEngine.Random.Range(0, vikingIcons.Length)], 
                                        leftDownBalot)
                    };
                    
                    if (vote.inputPlayer != null && vote.inputPlayer.controllers.hasMouse)
                    {
                        allButtonsInteractable = true;
                    }

                    if (vote.uiObject)
                    {
                        vote.uiObject.SetActive(false);
                        // Non-boss icons take the player's colour and boss icons stay white; the
                        // icon must carry an IColorable component.
                        vote.uiObject.GetComponent<IColorable>().ColorableColor = (vote.roomPlayer.Faction != PlayerFaction.BOSS) ? 
                                                                                    vote.roomPlayer.Description.color : 
                                                                                    Color.white;
                    }

                    _votes.Add(vote);
                }
            }

            upLeftButton.interactable    = allButtonsInteractable;
            upRightButton.interactable   = allButtonsInteractable;
            downLeftButton.interactable  = allButtonsInteractable;
            downRightButton.interactable = allButtonsInteractable;
        }

        /// <summary>
        /// Replaces the previous thumbnails with one for each available option, reading both option
        /// and modifier arrays from the match mode, which must implement IMatchWithMapVoting. Slot
        /// order follows the room vote values: options[0] left-up, [1] right-up, [2] left-down, [3]
        /// right-down.
        /// </summary>
        public void GenerateMapThumbnails()
        {
            if (_mapThumbnail_UpLeft    != null) Destroy(_mapThumbnail_UpLeft);
            if (_mapThumbnail_UpRight   != null) Destroy(_mapThumbnail_UpRight);
            if (_mapThumbnail_DownLeft  != null) Destroy(_mapThumbnail_DownLeft);
            if (_mapThumbnail_DownRight != null) Destroy(_mapThumbnail_DownRight);

            if (MatchMode.MapList != null)
            {
                int[] options          = (GameManagers.Match.Mode as IMatchWithMapVoting).MapOptions;
                int[] mapModifiers     = (GameManagers.Match.Mode as IMatchWithMapVoting).MapModifiers;
                // Missing entries become -1. Example: options {5, 8} gives left-up 5, right-up 8,
                // and -1 for both down slots, so vote_2 and vote_3 are hidden.
                _leftUpSceneIdx        = (options.Length > 0) ? options[0] : -1;
                _rightUpSceneIdx       = (options.Length > 1) ? options[1] : -1;
                _leftDownSceneIdx      = (options.Length > 2) ? options[2] : -1;
                _rightDownSceneIdx     = (options.Length > 3) ? options[3] : -1;
                
                vote_0.SetActive(_leftUpSceneIdx != -1);
                vote_1.SetActive(_rightUpSceneIdx != -1);
                vote_2.SetActive(_leftDownSceneIdx != -1);
                vote_3.SetActive(_rightDownSceneIdx != -1);


                GameMap map;

                if (_leftUpSceneIdx != -1)
                {
                    // A scene index is turned into a map through gameScenes and then MapList;
                    // mapModifiers uses the same slot indices as options.
                    map = MatchMode.MapList[SceneManager.Instance.gameScenes[_leftUpSceneIdx]];
                    _mapThumbnail_UpLeft = Instantiate(map.thumbnail, leftUpMapPosition.position, leftUpMapPosition.rotation);
                    _AddModifiersToThumbnail(mapModifiers[0], leftUpModifiersParent);
                    mapCamera_LeftUp.enabled = true;
                }

                if (_leftDownSceneIdx != -1)
                {
                    map = MatchMode.MapList[SceneManager.Instance.gameScenes[_leftDownSceneIdx]];
                    _mapThumbnail_DownLeft = Instantiate(map.thumbnail, leftDownMapPosition.position, leftDownMapPosition.rotation);
                    _AddModifiersToThumbnail(mapModifiers[2], leftDownModifiersParent);
                    mapCamera_LeftDown.enabled = true;
                }

                if (_rightUpSceneIdx != -1)
                {
                    map = MatchMode.MapList[SceneManager.Instance.gameScenes[_rightUpSceneIdx]];
                    _mapThumbnail_UpRight = Instantiate(map.thumbnail, rightUpMapPosition.position, rightUpMapPosition.rotation);
                    _AddModifiersToThumbnail(mapModifiers[1], rightUpModifiersParent);
                    mapCamera_RightUp.enabled = true;
                }

                if (_rightDownSceneIdx != -1)
                {
                    map = MatchMode.MapList[SceneManager.Instance.gameScenes[_rightDownSceneIdx]];
                    _mapThumbnail_DownRight = Instantiate(map.thumbnail, rightDownMapPosition.position, rightDownMapPosition.rotation);
                    _AddModifiersToThumbnail(mapModifiers[3], rightDownModifiersParent);
                    mapCamera_RightDown.enabled = true;
                }
            }
        }

        /// <summary>
        /// Match callback that receives the winning scene index and runs the result action of the
        /// slot that holds it. If the same scene sits in two slots, the first match in the order
        /// left-up, left-down, right-down, right-up wins.
        /// </summary>
        private void _OnMapVoteResults(int i)
        {
            if (_leftUpSceneIdx == i)
            {
                leftUpResult.Run();
            }
            else if (_leftDownSceneIdx == i)
            {
                leftDownResult.Run();
            }
            else if (_rightDownSceneIdx == i)
            {
                rightDownResult.Run();
            }
            else if (_rightUpSceneIdx == i)
            {
                rightUpResult.Run();
            }
            else
            {
                Debug.LogError("Vote resuts invalid for current vote options");
            }

            _votingIsRunning = false;
            var map = MatchMode.MapList[SceneManager.Instance.gameScenes[i]];
            SoundManager.Play(SoundManager.UIEvent.Vote_Results);
            // Unregisters itself so the result actions run at most once per activation.
            GameManagers.Match.RemoveMapSelectCallback(_OnMapVoteResults);
        }

        private void _OnTimerTick(float time)
        {
            _time = time;
        }

        /// <summary>
        /// Match map-select callback registered in OnActivate; stores the result and stops the
        /// polling loop.
        /// </summary>
        private void _OnSelectMap(int index)
        {
            _votingResult = index;
            _votingIsRunning = false;
        }

        /// <summary>
        /// Drives one voting session: it waits for the map options, switches off the lobby cameras,
        /// builds voters and thumbnails, then updates the timer text and polls input each frame
        /// until _votingIsRunning is cleared by a result callback or OnDisable.
        /// </summary>
        private IEnumerator CountdownRoutine()
        {
            if (!_votingIsRunning)
            {
                // The options are not published at the moment the screen opens, so setup waits
                // until MapOptions is non-null.
                yield return new WaitUntil(() => (GameManagers.Match.Mode as IMatchWithMapVoting).MapOptions != null);
                Menu<LobbyMenu>.Instance.lobbyCamera.enabled = false;
                Menu<LobbyMenu>.Instance.uiCamera.enabled    = false;
                SoundManager.Play(SoundManager.UIEvent.Vote_Start);
                if (_votes == null)
                {
                    GenerateVotersLists();
                }
                GenerateMapThumbnails();
                activateAction.Run();
                // _votingIsRunning is only set a frame after activateAction starts, so mouse
                // handlers and UpdateVoting stay inactive until then.
                yield return null;
                _votingIsRunning = true;
            }

            GameManagers.Match.AddMapSelectCallback(_OnMapVoteResults);

            yield return null;

            while (_votingIsRunning)
            {
                // The seconds are truncated to an int first. Example: 125.7 gives 125, so 125/60 =
                // 2 and 125%60 = 5, shown as "02:05".
                timerText.text = string.Format("{0}:{1}", ((int)_time/60).ToString("00"), ((int)_time%60).ToString("00"));

                UpdateVoting();

                yield return null;
            }

            // After voting ends, the timer reads 00:00 and the mouse buttons are disabled.
            timerText.text = string.Format("00:00");
            upLeftButton.interactable    = false;
            upRightButton.interactable   = false;
            downLeftButton.interactable  = false;
            downRightButton.interactable = false;
        }

        /// <summary>
        /// Treats the int as MapModifiers flags and adds one icon from modifierPrefab under the
        /// parent for each matching table entry; the icons are tracked in _allModifiersIcons for
        /// the next activation.
        /// </summary>
        public void _AddModifiersToThumbnail(int modifiersintValue, RectTransform parentTransform)
        {
            MapModifiers modifiers = (MapModifiers)modifiersintValue;

            Image moifiersUIThumbnail;

            var modifiersArray = _FindModifiersData(modifiers);

            for(int i = 0; i < modifiersArray.Count; i++)
            {
                moifiersUIThumbnail = Instantiate(modifierPrefab, parentTransform);
                moifiersUIThumbnail.sprite = modifiersArray[i];
                moifiersUIThumbnail.gameObject.SetActive(true);
                _allModifiersIcons.Add(moifiersUIThumbnail);
            }
        }

        /// <summary>
        /// Matches by bit overlap, so a value with two flags set returns the icons of every table
        /// entry that has either flag; a value of 0 returns an empty list.
        /// </summary>
        private List<Sprite> _FindModifiersData(MapModifiers modifiers)
        {
            List<Sprite> returnValue = new List<Sprite>();

            for(int i = 0; i < mapModifiers.Length; i++)
            {
                if ((mapModifiers[i].modifier & modifiers) != 0)
                {
                    returnValue.Add(mapModifiers[i].icon);
                }
            }
            return returnValue;
        }
    }
}
