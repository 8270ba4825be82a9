/*
 * Lists where an emote dialog can open: centred, or in one of eight directions.
 */
namespace TalviNix.UI
{
    public enum EmoteDialogDirection
    {
        NONE_CENTER,
        UP,
        DOWN,
        LEFT,
        RIGHT,
        UP_LEFT,
        UP_RIGHT,
        DOWN_LEFT,
        DOWN_RIGHT
    }
}
