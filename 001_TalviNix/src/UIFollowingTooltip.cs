/*
 * Keeps a UI element positioned over a world transform. Setup stores the target, the UI camera and
 * the parent rect, and sets the localized message and glyph player. Each LateUpdate then maps the
 * target's viewport position onto the parent rect. Setup must run before the first LateUpdate,
 * because LateUpdate reads those fields.
 */
using Rewired;
using UnityEngine;

namespace TalviNix
{
    public class UIFollowingTooltip : MonoBehaviour
    {
        public LocalizedText localizedText;
        public TextMeshProGlyphParser parser;
        public int defaultPlayer = 0;

        private RectTransform _rectTransform;
        private RectTransform _parentTransform;
        private Transform _followedTransform;
        private UICamera _uiCam;

        public void Setup(Transform worldTransform, string message)
        {
            _parentTransform = transform.parent as RectTransform;
            _rectTransform = transform as RectTransform;
            if (localizedText)
            {
                localizedText.SetLocalizedId(message);
            }
            _followedTransform = worldTransform;
            _uiCam = VideoManager.Instance.UICamera;
            if (parser)
            {
                // Glyphs in the text are resolved for the Rewired player at index defaultPlayer.
                parser.SetInputPlayer(ReInput.players.GetPlayer(defaultPlayer));
            }
        }

        private void LateUpdate()
        {
            Vector3 pos = _uiCam.Camera.WorldToViewportPoint(_followedTransform.position);

            // Viewport coordinates run from 0 to 1, so (0.5, 0.25) in a 1920x1080 parent gives
            // (960, 270). This local position is measured from the parent's pivot, so it matches
            // the screen point when that pivot is at the lower-left corner.
            _rectTransform.localPosition = new Vector2(pos.x * _parentTransform.rect.width, pos.y * _parentTransform.rect.height);
        }
    }
}
