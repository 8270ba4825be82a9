/*
 * Lists how a player navigates: by mouse, joystick or remote.
 */
namespace TalviNix.Utils
{
    public enum PlayerNavigationType
    {
        MOUSE,
        JOYSTICK,
        REMOTE
    }
}
