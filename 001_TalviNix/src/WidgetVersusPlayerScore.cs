/*
 * Shows the score of the player in one slot and tints chosen graphics with that player's color.
 * The first registered state whose room player has this slotId binds the widget. Binding
 * subscribes to the match's score event and passes the state on to the child widgets. Later
 * registrations are ignored until the matching unregister clears the binding.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class WidgetVersusPlayerScore : HUDWidget
    {
        public int slotId;
        public HUDWidget[] childWidgets;
        public TMP_Text score;

        public Graphic[] colorableGraphics;
        [Range(0f, 1f)] public float alphaOverride;

        public IGameRoomPlayer RegisteredPlayer { get; protected set; }

        /// <summary>
        /// Null when the match mode has no per-player score. In that case no score, color or
        /// subscription is set up.
        /// </summary>
        private IMatchWithPlayerScore _match;

        public override void Initialize()
        {
            base.Initialize();
            _match = GameManagers.Match.Mode as IMatchWithPlayerScore;
        }

        public override void RegisterAvatarState(AvatarState state)
        {
            // Once the widget is bound, later states skip even the base registration.
            if (RegisteredPlayer != null)
                return;

            // States for other slots still go through base registration before being rejected
            // below.
            base.RegisterAvatarState(state);

            if (state != null)
            {
                if (state.player.character.RoomPlayer.SlotId == slotId)
                {
                    RegisteredPlayer = state.player.character.RoomPlayer;
                }
            }

            // Without a score match the player may still be recorded, but the method returns
            // before any score, color or child setup.
            if (_match != null && RegisteredPlayer != null)
            {
                _match.OnPlayerScoreUpdated += _match_OnPlayerScoreUpdated;
            }
            else return;

            // The current score is read here so the label is right before the first update event.
            score.text = _match.GetPlayerScore(RegisteredPlayer).ToString();
            score.color = RegisteredPlayer.Description.color;

            for (int i = childWidgets.Length - 1; i >= 0; i--)
            {
                childWidgets[i].RegisterAvatarState(state);
            }

            for (int i = colorableGraphics.Length - 1; i >= 0; i--)
            {
                // Each graphic gets the player's color with its alpha replaced by alphaOverride,
                // which ranges from 0 to 1.
                colorableGraphics[i].color = RegisteredPlayer.Description.color.WithA(alphaOverride);
            }
        }

        private void _match_OnPlayerScoreUpdated(IGameRoomPlayer arg1, int arg2)
        {
            // Score events for any other player are ignored.
            if (RegisteredPlayer == null || arg1 == null || arg1 != RegisteredPlayer)
                return;

            if (score)
            {
                score.text = arg2.ToString();
            }
            else Debug.Log(score);
        }

        public override void UnregisterAvatarState(AvatarState state)
        {
            base.UnregisterAvatarState(state);

            // The handler is removed only for the state that belongs to this slot, and the slot
            // is cleared so it can bind again.
            if (_match != null && state != null && RegisteredPlayer != null
                && state.player.character.RoomPlayer == RegisteredPlayer)
            {
                _match.OnPlayerScoreUpdated -= _match_OnPlayerScoreUpdated;
                RegisteredPlayer = null;
            }
        }
    }
}
