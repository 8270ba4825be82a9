// Stand-in for Rewired's InputActionEventData, ControllerStatusChangedEventArgs and ActiveControllerChangedDelegate.
using System;

namespace Rewired
{
    public delegate void ActiveControllerChangedDelegate(Controller controller);

    /// <summary>
    /// Only button reads exist here; Rewired's event data also gives axis values and ids.
    /// </summary>
    public struct InputActionEventData
    {
        readonly Player _player;
        readonly int _actionId;

        internal InputActionEventData(Player player, int actionId)
        {
            _player = player;
            _actionId = actionId;
        }

        public bool GetButton() { return _player.GetButton(_actionId); }
        public bool GetButtonDown() { return _player.GetButtonDown(_actionId); }
        public bool GetButtonUp() { return _player.GetButtonUp(_actionId); }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public int controllerId { get; private set; }
        public ControllerType controllerType { get; private set; }

        internal ControllerStatusChangedEventArgs(Controller controller)
        {
            controllerId = controller.id;
            controllerType = controller.type;
        }
    }
}
