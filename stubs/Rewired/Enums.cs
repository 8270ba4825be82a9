// Stand-in for Rewired's enums (ControllerType, AxisRange, Pole, InputActionType, ControllerElementType, UpdateLoopType).
namespace Rewired
{
    /// <summary>
    /// Rewired also has a Custom controller type; this stub does not.
    /// </summary>
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2
    }

    public enum AxisRange
    {
        Full = 0,
        Positive = 1,
        Negative = 2
    }

    public enum Pole
    {
        Positive = 0,
        Negative = 1
    }

    public enum InputActionType
    {
        Axis = 0,
        Button = 1
    }

    public enum ControllerElementType
    {
        Axis = 0,
        Button = 1
    }

    public enum UpdateLoopType
    {
        Update = 0,
        FixedUpdate = 1
    }
}
