/*
 * Runs the awards screen. On activation it builds one display panel per award slot, binds room
 * players to slots by slot id and starts a coroutine that hands out awards one slot at a time,
 * while every frame calls Run on each slot. The continue button on the Rewired system player or
 * SkipAwardSequence cuts the waits short. At its end the sequence calls End on the slots and opens
 * the lobby menu if it is not already open.
 */
using TalviNix.Input;
using TalviNix.UI;
using TalviNix.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace TalviNix
{
    public class AwardsMenu : SimpleMenu<AwardsMenu>
    {
        /// <summary>
        /// Indexed by each room player's SlotId, so it must hold a slot for every id in use.
        /// </summary>
        public AwardPlayerSlotBase[] awardSlots;

        public float fov = 30;

        [Header("References")]
        public Camera uiCamera;
        public Camera lobbyCamera;
        public UnityEngine.Audio.AudioMixerSnapshot mixerSnapshot;

        public RectTransform lobbyPanelBoss;
        public RectTransform lobbyPanelHero;

        public CanvasScaler cvScaler;

        public GameObject skipButton;

        private bool _backPressed;
        private bool _awardsShown;

        [Header("Timers")]
        public float startFadeTime = 0.5f;
        public float minAwardWaitTime = 1f;
        public float maxAwardWaitTime = 2f;
        public float returnToLobbyWaitTime = 5f;

        [Header("Inputs")]
        public string continueCommand = "UIGlobalSubmit";

        protected override void Awake()
        {
            base.Awake();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Cleared before SetupSlots starts a new sequence; otherwise a skip from an earlier
            // run would end this one at once.
            _backPressed = false;
            SetupSlots();

            if (mixerSnapshot)
            {
                mixerSnapshot.TransitionTo(0.5f);
            }
        }

        /// <summary>
        /// Panels are created before players are assigned, because assigning a player writes to the
        /// slot's panel.
        /// </summary>
        protected virtual void SetupSlots()
        {
            for (int i = 0; i < awardSlots.Length; i++)
            {
                awardSlots[i].ParentMenu = this;
                GameObject panel = Instantiate(awardSlots[i].displayPanelPrefab, (awardSlots[i].Faction == PlayerFaction.BOSS) ? lobbyPanelBoss : lobbyPanelHero);
                RectTransform panelTransform = panel.GetComponent<RectTransform>();
                if (panelTransform)
                {
                    panelTransform.localPosition = Vector3.zero;
                    // Keeps the panel's height and takes x and z from where the slot sits in the
                    // UI camera's screen space.
                    panelTransform.position = new Vector3(uiCamera.WorldToScreenPoint(awardSlots[i].transform.position).x, panelTransform.position.y, uiCamera.WorldToScreenPoint(awardSlots[i].transform.position).z);
                    awardSlots[i].DisplayPanel = panel.GetComponent<UILobbyDisplayPanel>();
                }
            }

            for (int i = 0, n = GameManagers.Room.GetPlayerCount(true); i < n; i++)
            {
                IGameRoomPlayer room_player = GameManagers.Room.GetPlayer(i);
                // A SlotId of -1 leaves the player without an award slot.
                if (room_player.SlotId != -1)
                {
                    awardSlots[room_player.SlotId].Player = room_player;
                }
            }

            StartCoroutine(ShowAwards());
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            for (int i = 0; i < awardSlots.Length; i++)
            {
                awardSlots[i].Run();
            }
        }

        /// <summary>
        /// Each slot with a player gets ReceiveAward, followed by a random wait between
        /// minAwardWaitTime and maxAwardWaitTime (1 to 2 seconds by default). After a skip, the
        /// remaining slots still receive their award, one per frame, with no wait.
        /// </summary>
        private IEnumerator ShowAwards()
        {
            _awardsShown = true;

            yield return null;

            Player _player = ReInput.players.GetSystemPlayer();
            float t = 0;

            // Show awards and give controls to shortcut sequence
            for (int i = 0; i < awardSlots.Length; i++)
            {
#pragma warning disable RCS1246
                yield return null;
#pragma warning restore RCS1246

                if (awardSlots[i].Player != null)
                {
                    awardSlots[i].ReceiveAward();
                    t = UnityEngine.Random.Range(minAwardWaitTime, maxAwardWaitTime);

                    // A press sets t to 0 and raises _backPressed, which ends this wait and every
                    // later one.
                    while (t > 0 && !_backPressed)
                    {
                        if (_player.GetButtonDown(continueCommand) || _backPressed)
                        {
                            t = 0;
                            _backPressed = true;
                        }
                        t -= Time.deltaTime;

#pragma warning disable RCS1246
                        yield return null;
#pragma warning restore RCS1246
                    }
                }
            }

            // After award sequence completed (or skipped)
            if (_backPressed)
            {
                skipButton.gameObject.SetActive(false);
                yield return new WaitForSeconds(UnityEngine.Random.Range(minAwardWaitTime, maxAwardWaitTime));
            }

            t = returnToLobbyWaitTime;

            // Control removed. End of award sequence.
            while (t > 0)
            {
                if (_player.GetButtonDown(continueCommand) || _backPressed)
                {
                    t = 0;
                }
                t -= Time.deltaTime;

#pragma warning disable RCS1246
                yield return null;
#pragma warning restore RCS1246
            }

            _AwardsEnd();
        }

        private void _AwardsEnd()
        {
            foreach (AwardPlayerSlotBase aps in awardSlots)
            {
                if (aps)
                {
                    aps.End();
                }
            }

            if (!Menu<LobbyMenu>.IsOpen())
            {
                LobbyMenu.Show();
            }
        }

        /// <summary>
        /// Only raises the flag; the running coroutine notices it on its next frame.
        /// </summary>
        public void SkipAwardSequence()
        {
            _backPressed = true;
        }
    }
}
