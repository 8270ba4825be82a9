/*
 * Shows the hit points of the first hero-faction state registered, as a life bar and an optional
 * "current/max" text. The handler is subscribed to that state's resource events and also called
 * once directly, so the bar starts at the current value.
 */
using TMPro;
using UnityEngine;

namespace TalviNix
{
    public class WidgetVikingLifeBar : HUDWidget
    {
        public Lifebar lifeBar;
        public TMP_Text lifeText;

        private AvatarState _state;
        private float _refillTime;

        public override void Initialize()
        {
            base.Initialize();

            // The life bar's delay time is read once here and written back before every update.
            _refillTime = lifeBar.delayTime;
        }


        public override void RegisterAvatarState(AvatarState state)
        {
            base.RegisterAvatarState(state);

            if (_state != null)
                return;

            if (state.player.character.RoomPlayer.Faction == PlayerFaction.HERO)
            {
                _state = state;
                _state.OnResourceChanged += _OnResourceChanged;
                // The previous value is passed as 0; the handler does not use it.
                _OnResourceChanged(state, AvatarState.Resource.HitPoints, 0, state.HitPoints, state.MaxHitPoints);
            }
        }

        public override void UnregisterAvatarState(AvatarState state)
        {
            base.UnregisterAvatarState(state);

            if (state == _state)
            {
                _state.OnResourceChanged -= _OnResourceChanged;
                _state = null;
            }
        }

        protected void _OnResourceChanged(AvatarState avatarState, AvatarState.Resource resource, float previous, float current, float max)
        {
            if (resource == AvatarState.Resource.HitPoints && avatarState == _state)
            {
                lifeBar.timeToDecrease = _refillTime;
                // The level is the fraction current/max, so max must be nonzero.
                lifeBar.UpdateLevel(current / max);
                if (lifeText)
                {
                    // The cast truncates, so 75.6 out of 100 shows "75/100".
                    lifeText.text = string.Format("{0}/{1}", (int) current, (int) max);
                }
            }
        }
    }
}
