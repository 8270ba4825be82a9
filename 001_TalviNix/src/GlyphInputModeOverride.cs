using Rewired;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Makes the glyphs under this object follow one input player's controller instead of the
    /// controller last used by anyone. Hide removes the glyphs until a player is set again.
    /// </summary>
    public class GlyphInputModeOverride : MonoBehaviour
    {
        private Player _player;
        private bool _hidden;

        public void SetPlayer(Player player)
        {
            if (_player != null)
            {
                _player.controllers.RemoveLastActiveControllerChangedDelegate(_OnPlayerControllerChanged);
            }

            _player = player;

            // Without a player the glyphs go back to following the last used controller.
            if (_player == null)
            {
                foreach (var parser in GetComponentsInChildren<GlyphParser>(true))
                {
                    parser.autoInputType = true;
                }
                return;
            }

            if (_hidden)
            {
                _hidden = false;
                gameObject.SetActive(true);
            }

            foreach (var parser in GetComponentsInChildren<TextMeshProGlyphParser>(true))
            {
                parser.SetInputPlayer(_player);
            }

            _player.controllers.AddLastActiveControllerChangedDelegate(_OnPlayerControllerChanged);
            _OnPlayerControllerChanged(_player, InputManager.Instance.GetActiveController(_player));
        }

        public void Hide()
        {
            _hidden = true;
            gameObject.SetActive(false);
        }

        void _OnPlayerControllerChanged(Player player, Controller controller)
        {
            if (controller == null) return;

            foreach (var parser in GetComponentsInChildren<GlyphParser>(true))
            {
                parser.autoInputType = false;
                parser.SetInputType(controller.type);
            }
        }

        void OnDestroy()
        {
            if (_player != null)
            {
                _player.controllers.RemoveLastActiveControllerChangedDelegate(_OnPlayerControllerChanged);
            }
        }
    }
}
