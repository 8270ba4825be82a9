/*
 * Shows a boss's name, its health bar and an optional "current/max" text. The first registered
 * avatar whose room player is in the BOSS faction becomes the tracked boss. Its name is localized,
 * its resource changes are subscribed, the bar is filled at once, and onBossRegistered fires
 * eventTriggerDelay seconds later. Unregistering that same avatar unsubscribes it and frees the
 * slot for another boss.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix
{

    public class WidgetBossLifeBar : HUDWidget
    {
        public Lifebar lifeBar;

        public TMP_Text lifeText;
        public TMP_Text bossName;

        [Space]
        public float eventTriggerDelay = 3f;
        public UnityEvent onBossRegistered;

        private float _refillTime;

        private AvatarState _state;

        public override void Initialize()
        {
            base.Initialize();
            // The bar's delayTime is captured here and reapplied as timeToDecrease on every hit
            // point change, so Initialize has to run before any hits arrive.
            _refillTime = lifeBar.delayTime;
        }

        private IEnumerator _EvTrigDelay()
        {
            yield return new WaitForSeconds(eventTriggerDelay);
            onBossRegistered.Invoke();
        }

        public override void RegisterAvatarState(AvatarState state)
        {
            base.RegisterAvatarState(state);
            // Once a boss is tracked, later registrations only get the base glyph binding.
            if(_state != null)
            {
                return;
            }
            if (state.player.character.RoomPlayer.Faction == PlayerFaction.BOSS)
            {
                // Boss-faction characters are assumed to carry BossParameters; any other
                // parameter type makes this cast throw.
                bossName.text = LocalizationManager.Instance.TryGetLocalizedText(((BossParameters)state.player.character.Parameters).nameTextId);
                _state = state;
                _state.OnResourceChanged += _OnResourceChanged;
                StartCoroutine(_EvTrigDelay());
                // A synthetic change with previous 0 makes the bar and text show current health
                // right away, instead of waiting for the first hit.
                _OnResourceChanged(state, AvatarState.Resource.HitPoints, 0f, state.HitPoints, state.MaxHitPoints);
            }
        }

        public override void UnregisterAvatarState(AvatarState state)
        {
            base.UnregisterAvatarState(state);
            if(state == _state)
            {
                _state.OnResourceChanged -= _OnResourceChanged;
                _state = null;
            }
        }

        protected void _OnResourceChanged(AvatarState avatarState, AvatarState.Resource resource, float previous, float current, float max)
        {
            if(resource == AvatarState.Resource.HitPoints && avatarState == _state)
            {
                lifeBar.timeToDecrease = _refillTime;
                lifeBar.UpdateLevel(current / max);

                if (lifeText)
                {
                    // The int casts truncate, so current 1234.7 and max 5000 display as
                    // "1234/5000".
                    lifeText.text = string.Format("{0}/{1}", (int)current, (int)max);
                }
            }
        }
    }
}
