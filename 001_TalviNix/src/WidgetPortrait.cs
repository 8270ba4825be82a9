/*
 * Shows the portrait sprite from the first registered avatar's character parameters. Unregistering
 * that avatar frees the slot for another one but leaves the sprite in place.
 */
using UnityEngine.UI;

namespace TalviNix
{

    public class WidgetPortrait : HUDWidget
    {
        public Image portrait;

        private AvatarState _state;

        public override void RegisterAvatarState(AvatarState state)
        {
            base.RegisterAvatarState(state);
            if (_state != null)
            {
                return;
            }

            _state = state;
            portrait.sprite = _state.player.character.Parameters.portrait;
        }

        public override void UnregisterAvatarState(AvatarState state)
        {
            base.UnregisterAvatarState(state);
            if(state == _state)
            {
                _state = null;
            }
        }
    }
}
