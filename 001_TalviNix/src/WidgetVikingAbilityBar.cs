/*
 * Shows the hero's ability cooldown as a fill bar, a countdown text and an icon that brightens
 * when the ability is ready. The widget binds to the first registered state of exact type
 * HeroAvatarState whose avatar has an ability item, and follows its Cooldown_Base resource events.
 * Between events, Update counts the cooldown down by frame time. It redraws the text and bar only
 * when the shown value changes.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class WidgetVikingAbilityBar : HUDWidget
    {
        public Image fillBar;
        public Image abilityIcon;
        public TMP_Text abilityCooldownText;
        public Color inactiveIconColor;

        /// <summary>
        /// The bound hero state, cleared when that same state is unregistered.
        /// </summary>
        private AvatarState _state;
        private float _refillTime;
        private float _currentAbilityCooldown;
        private float _maxAbilityCooldown;
        /// <summary>
        /// The last value drawn. Update compares against it so the text is not rewritten every
        /// frame.
        /// </summary>
        private float _displayedAbilityCooldown;

        private bool _iconActive = true;
        public bool IconActive
        {
            get { return _iconActive; }
            protected set
            {
                // The setter acts only on a real change, so assigning the current value leaves the
                // glyphs and color alone.
                if (_iconActive == value) return;

                _iconActive = value;

                _SetGlyphsVisible(_iconActive);
                abilityIcon.color = _iconActive ? Color.white : inactiveIconColor;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        private void Update()
        {
            // The local countdown runs only for values strictly between 0 and the max. A value
            // equal to the max is drawn once with empty text and waits for the next event to lower
            // it.
            if (_currentAbilityCooldown > 0f && _currentAbilityCooldown < _maxAbilityCooldown)
            {
                _currentAbilityCooldown -= Time.deltaTime;

                // Above one second the text shows whole seconds, so 3.7 shows "3", and it redraws
                // only when that whole number changes.
                if (_currentAbilityCooldown > 1f)
                {
                    if (_displayedAbilityCooldown != Mathf.FloorToInt(_currentAbilityCooldown))
                    {
                        _displayedAbilityCooldown = Mathf.FloorToInt(_currentAbilityCooldown);
                        abilityCooldownText.text = ((int)_displayedAbilityCooldown).ToString();
                        fillBar.fillAmount = 1 - (_currentAbilityCooldown / _maxAbilityCooldown);
                    }
                }
                else
                {
                    // At one second or below the text uses one decimal, and values under 1 drop
                    // the leading zero, so 0.3 shows ".3".
                    if ((_displayedAbilityCooldown*10) != Mathf.FloorToInt(_currentAbilityCooldown * 10))
                    {
                        _displayedAbilityCooldown = _currentAbilityCooldown;
                        abilityCooldownText.text = _displayedAbilityCooldown >= 1f ? _displayedAbilityCooldown.ToString("0.0") : _displayedAbilityCooldown.ToString(".0");
                        fillBar.fillAmount = 1-(_currentAbilityCooldown / _maxAbilityCooldown);
                    }
                }
            }
            else if (_displayedAbilityCooldown != _currentAbilityCooldown)
            {
                _displayedAbilityCooldown = _currentAbilityCooldown;
                abilityCooldownText.text = string.Empty;
                fillBar.fillAmount = 1-(_currentAbilityCooldown / _maxAbilityCooldown);
            }
        }

        public override void RegisterAvatarState(AvatarState state)
        {
            base.RegisterAvatarState(state);

            if (_state != null)
                return;

            // The check is on the exact type, so subclasses of HeroAvatarState are never bound.
            if (state.GetType() == typeof(HeroAvatarState))
            {
                _state = state;

                HeroAvatarState heroState = state as HeroAvatarState;
                if(((HeroAvatar)heroState.avatar).AbilityItem)
                {
                    _state.OnResourceChanged += _OnResourceChanged;

                    // The bar takes the ability item's color with alpha set to 0.
                    fillBar.color = ((HeroAvatar)heroState.avatar).AbilityItem.GetColor().WithA(0);
                    abilityIcon.sprite = ((HeroAvatar)heroState.avatar).AbilityItem.GetIcon();
                }
                else
                {
                    // With no ability item the widget hides itself and skips the icon reset below.
                    gameObject.SetActive(false);
                    return;
                }
            }

            // Setting the field to true first lets the false assignment get past the setter's
            // equality check, so the glyphs and icon color really update. A state of another type
            // is not stored but still causes this reset.
            _iconActive = true;
            IconActive = false;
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
            if (resource == AvatarState.Resource.Cooldown_Base && avatarState == _state)
            {
                _maxAbilityCooldown = max;
                _currentAbilityCooldown = current;

                // The icon is active only when the cooldown is exactly 0.
                IconActive = current == 0;
            }
        }

    }
}
