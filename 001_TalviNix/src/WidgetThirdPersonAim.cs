/*
 * Fades an aim marker in while the registered avatar's weapon or ability item is playing, and out
 * afterwards. Registration stores the avatar's transform and adds its weapon and hero ability item
 * to the watched list. LateUpdate resets the fade clock while any watched item plays and advances
 * it otherwise, then samples fadeCurve for the alpha. The marker sits at a fixed point of the
 * parent rect, centered horizontally at screenHeight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{

    public class WidgetThirdPersonAim : HUDWidget
    {
        [Header("References")]
        public Image widgetAim;
        public RectTransform movableRect;
        public RectTransform parentRect;
        public CanvasGroup cvsGroup;

        [Header("Paramters")]
        [Range(0, 1)]
        public float screenHeight = 0.6f;

        public AnimationCurve fadeCurve;
        private float _fadeTime;

        private Transform _followedTransform;
        private Camera _cam;
        /// <summary>
        /// Collects watched items from every registration; UnregisterAvatarState leaves this list
        /// and the followed transform as they are.
        /// </summary>
        private List<AvatarItem> _items = new List<AvatarItem>();

        public override void RegisterAvatarState(AvatarState state)
        {
            base.RegisterAvatarState(state);
            _followedTransform = state.transform;

            if (state.avatar.Weapon != null)
            {
                _items.Add(state.avatar.Weapon);
            }
            HeroAvatar heroAvatar = state.avatar as HeroAvatar;
            if(heroAvatar != null && heroAvatar.AbilityItem != null)
            {
                _items.Add(heroAvatar.AbilityItem);
            }

            _cam = VideoManager.Instance.UICamera.Camera;
        }

        public override void UnregisterAvatarState(AvatarState state)
        {
            base.UnregisterAvatarState(state);
        }

        void LateUpdate()
        {
            if (_followedTransform == null)
            {
                return;
            }

            if (IsVisible())
            {
                // A clock of zero makes fadeCurve's first value the alpha while an item plays, and
                // later keys drive the fade-out.
                _fadeTime = 0;
            }
            else
            {
                _fadeTime += Time.deltaTime;
            }

            float fadeValue = fadeCurve.Evaluate(_fadeTime);
            // Skipped only while the marker is hidden and the curve keeps it hidden.
            if (cvsGroup.alpha > 0 || fadeValue > 0)
            {
                cvsGroup.alpha = fadeValue;
                // For example, a 1920x1080 parent with screenHeight 0.6 gives a local position of
                // (960, 648).
                movableRect.localPosition = new Vector2(0.5f, screenHeight) * new Vector2(parentRect.rect.width, parentRect.rect.height);
            }
        }

        private bool IsVisible()
        {
            if(_items == null)
            {
                return false;
            }
            for (int i = _items.Count - 1; i >= 0; --i)
            {
                if (_items[i].IsPlaying())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
