// Stand-in for Rewired's InputActionEventData, ControllerStatusChangedEventArgs and ActiveControllerChangedDelegate.
using System;

namespace Rewired
{
    public delegate void ActiveControllerChangedDelegate(Controller controller);

    public struct InputActionEventData
    {
        public int playerId { get; private set; }
        public int actionId { get; private set; }
        public UpdateLoopType updateLoop { get; private set; }

        public Player player { get { return ReInput.players.GetPlayer(playerId); } }

        public string actionName
        {
            get
            {
                var a = ReInput.mapping.GetAction(actionId);
                return a != null ? a.name : null;
            }
        }

        internal InputActionEventData(Player player, int actionId, UpdateLoopType updateLoop)
        {
            playerId = player.id;
            this.actionId = actionId;
            this.updateLoop = updateLoop;
        }

        public bool GetButton() { return player.GetButton(actionId); }
        public bool GetButtonDown() { return player.GetButtonDown(actionId); }
        public bool GetButtonUp() { return player.GetButtonUp(actionId); }
        public bool GetNegativeButton() { return player.GetNegativeButton(actionId); }
        public float GetAxis() { return player.GetAxis(actionId); }
        public float GetAxisRaw() { return player.GetAxisRaw(actionId); }
        public float GetButtonTimePressed() { return player.GetButtonTimePressed(actionId); }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; private set; }
        public int controllerId { get; private set; }
        public ControllerType controllerType { get; private set; }
        public Controller controller { get; private set; }

        internal ControllerStatusChangedEventArgs(Controller controller)
        {
            this.controller = controller;
            name = controller.name;
            controllerId = controller.id;
            controllerType = controller.type;
        }
    }
}
