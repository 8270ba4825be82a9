/*
 * Base class for HUD widgets: the lifecycle and register hooks are empty here and are filled in by
 * subclasses, while the glyph handling is shared. When a human player's avatar registers, every
 * glyph parser is bound to the Rewired player for that room player's local id. Two helpers let
 * subclasses show or hide all glyphs at once, or one glyph by index.
 */
using UnityEngine;

namespace TalviNix
{

    public class HUDWidget : MonoBehaviour{
        public TextMeshProGlyphParser[] glyphs;

        protected virtual void Awake()
        {

        }

        protected virtual void OnDestroy()
        {

        }

        public virtual void RegisterAvatarState(AvatarState state)
        {
            // Non-human players and widgets without glyphs skip the binding entirely.
            if(state.player.character.RoomPlayer.IsHuman() && glyphs != null && glyphs.Length > 0)
            {
                Rewired.Player myRewiredPlayer = Rewired.ReInput.players.GetPlayer(state.player.character.RoomPlayer.Description.localId);
                for(int i = 0; i < glyphs.Length; i++)
                {
                    glyphs[i].SetInputPlayer(myRewiredPlayer);
                }
            }
        }

        public virtual void UnregisterAvatarState(AvatarState state)
        {

        }

        public virtual void Initialize()
        {

        }

        public virtual void Shutdown()
        {

        }

        protected virtual void _SetGlyphsVisible(bool state)
        {
            if(glyphs != null)
            {
                for (int i = 0; i < glyphs.Length; i++)
                {
                    glyphs[i].gameObject.SetActive(state);
                }
            }
        }

        protected virtual void _SetGlyphVisible(int index, bool state)
        {
            // An index past the end of the array is ignored, so callers can ask for glyph 1 when
            // only one glyph exists.
            if(glyphs != null && index < glyphs.Length)
            {
                glyphs[index].gameObject.SetActive(state);
            }
        }
    }
}
