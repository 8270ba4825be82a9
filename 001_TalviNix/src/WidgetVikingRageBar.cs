/*
 * Shows the hero's rage as a fill bar, with an icon that brightens when rage is full. The widget
 * binds the first registered state of exact type HeroAvatarState whose avatar has a selectable
 * gadget, and hides itself when the avatar has none. On Rage resource events it sets the fill to
 * current over max.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class WidgetVikingRageBar : HUDWidget
    {
        public Image fillBar;
        public Image rageIcon;
        public Color inactiveIconColor;

        private AvatarState _state;
        private float _refillTime;

        private bool _iconActive = false;
        public bool IconActive
        {
            get { return _iconActive; }
            protected set
            {
                // The setter acts only on a real change, so assigning the current value does
                // nothing.
                if (_iconActive == value) return;

                _iconActive = value;

                _SetGlyphsVisible(_iconActive);

                rageIcon.color = rageIcon.color = _iconActive ? Color.white : inactiveIconColor;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }


        public override void RegisterAvatarState(AvatarState state)
        {
            base.RegisterAvatarState(state);

            if (_state != null)
                return;

            // The check is on the exact type, so subclasses of HeroAvatarState are not bound.
            if (state.GetType() == typeof(HeroAvatarState))
            {
                _state = state;

                HeroAvatarState heroState = state as HeroAvatarState;
                if(((HeroAvatar)heroState.avatar).SelectableGadget)
                {
                    _state.OnResourceChanged += _OnResourceChanged;

                    // The bar takes the gadget's color with alpha set to 0.
                    fillBar.color = ((HeroAvatar)heroState.avatar).SelectableGadget.GetColor().WithA(0);
                    rageIcon.sprite = ((HeroAvatar)heroState.avatar).SelectableGadget.GetIcon();
                }
                else
                {
                    // With no gadget the widget hides itself and skips the icon reset.
                    gameObject.SetActive(false);
                    return;
                }
                    
            }

            // Setting the field to true first forces the setter to run, so the icon starts dimmed.
            // This also happens for states that are not stored.
            _iconActive = true;
            IconActive = false;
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
            if (resource == AvatarState.Resource.Rage && avatarState == _state)
            {
                // The fill is the fraction current/max, so 30 of 100 fills 0.3.
                fillBar.fillAmount = current / max;
                // The icon lights only at exactly full rage: 100 of 100 is lit, while 99.9 stays
                // dim.
                IconActive = current == max;
            }
        }

    }
}
