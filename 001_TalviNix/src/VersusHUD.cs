/*
 * Versus-match HUD that places a score widget for each player under its team's container. On Awake
 * it reads the team count from the current match mode. With two teams it enables containers 1 and
 * 2 and their team score widgets; otherwise it uses the single shared container 3. Register clones
 * the score prefab once per avatar state and keys the clone by that state. Unregister destroys the
 * clone and removes its entry.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalviNix {

    public class VersusHud : GameHUD
    {
        [Header("References")]
        public WidgetVersusPlayerScore playerScorePrefab;
        public WidgetVersusTeamScore[] teamScoreWidgets;

        private IMatchWithTeamScore _match;
        private Dictionary<AvatarState, WidgetVersusPlayerScore> _playerWidgets;
        private int _teamsCount;

        protected override void Awake()
        {
            base.Awake();
            // The mode must implement IMatchWithTeamScore; otherwise the cast gives null and the
            // GetTeamsCount call below throws.
            _match = GameManagers.Match.Mode as IMatchWithTeamScore;
            _playerWidgets = new Dictionary<AvatarState, WidgetVersusPlayerScore>();

            _teamsCount = _match.GetTeamsCount();

            // The prefab only serves as a template, so it is hidden; each clone is activated on
            // its own in Register.
            playerScorePrefab.gameObject.SetActive(false);
            if (_teamsCount == 2)
            {
                containers[1].gameObject.SetActive(true);
                containers[2].gameObject.SetActive(true);
                containers[3].gameObject.SetActive(false);
                // Team score widgets are initialized only in the two-team layout.
                for (int i = teamScoreWidgets.Length - 1; i >= 0; i--)
                {
                    teamScoreWidgets[i].Initialize();
                }
            }
            else
            {
                containers[1].gameObject.SetActive(false);
                containers[2].gameObject.SetActive(false);
                containers[3].gameObject.SetActive(true);
            }
        }

        public override void Register(AvatarState avatarState)
        {
            base.Register(avatarState);

            WidgetVersusPlayerScore widget;

            // A second Register for the same avatar still runs base.Register but creates no extra
            // widget.
            if (!_playerWidgets.TryGetValue(avatarState, out widget))
            {
                widget = Instantiate(playerScorePrefab, _GetTeamContainer((avatarState.player.character.RoomPlayer.TeamId)));
                widget.gameObject.SetActive(true);

                widget.slotId = avatarState.player.character.RoomPlayer.SlotId;
                widget.Initialize();
                widget.RegisterAvatarState(avatarState);
                _playerWidgets.Add(avatarState, widget);
            }
        }

        public override void Unregister(AvatarState avatarState)
        {
            base.Unregister(avatarState);

            WidgetVersusPlayerScore widget;
            if(_playerWidgets.TryGetValue(avatarState, out widget))
            {
                widget.UnregisterAvatarState(avatarState);
                // The entry is removed from _playerWidgets once the widget is destroyed, so a later
                // Register for the same avatar creates a new one.
                Destroy(widget.gameObject);
                _playerWidgets.Remove(avatarState);
            }
        }

        /// <summary>
        /// With two teams the team id indexes containers directly, so teamId 2 maps to
        /// containers[2]. Any other team count sends every player to containers[3].
        /// </summary>
        private RectTransform _GetTeamContainer(int teamId)
        {
            if(_teamsCount != 2)
            {
                return containers[3];
            }

            return containers[teamId];
        }
    }
}
