/*
 * Hides a set of objects while the last active Rewired controller is of one chosen type, and shows
 * them otherwise. OnEnable applies the current controller with a forced check and then subscribes
 * to changes of the last active controller. OnDisable unsubscribes. When no controller is
 * reported, keyboard is assumed.
 */
using UnityEngine;
using Rewired;

namespace TalviNix.Input
{
    public class ActiveControllerObjectEnabler : MonoBehaviour
    {
        public Rewired.ControllerType DefaultControllerType { get { return Rewired.ControllerType.Keyboard; } }
        public GameObject[] objectsToHide;
        public Rewired.ControllerType hideForControllerType;

        private bool _objectsActive;

        void OnEnable()
        {
            _CheckControllers(ReInput.controllers.GetLastActiveController(), true);

            ReInput.controllers.AddLastActiveControllerChangedDelegate(_OnLastActiveControllerChanged);
        }

        void OnDisable()
        {
            ReInput.controllers.RemoveLastActiveControllerChangedDelegate(_OnLastActiveControllerChanged);
        }

        private void _OnLastActiveControllerChanged(Controller controller)
        {
            _CheckControllers(controller);
        }

        private void _CheckControllers(Controller controller, bool forceCheck = false)
        {
            var activeControllerType = DefaultControllerType;
            if (controller != null)
            {
                activeControllerType = controller.type;
            }
            // Mouse counts as keyboard on the forced check but is ignored on later changes, so
            // moving the mouse leaves the objects as they are.
            if (activeControllerType == ControllerType.Mouse)
            {
                if (forceCheck)
                    activeControllerType = ControllerType.Keyboard;
                else
                    return;
            }

            var active = activeControllerType != hideForControllerType;
            // Objects are only toggled when visibility changes. The forced check syncs them
            // anyway, since _objectsActive starts false and may not match the scene.
            if (forceCheck || active != _objectsActive)
            {
                for (int i = objectsToHide.Length - 1; i >= 0; i--)
                {
                    objectsToHide[i].SetActive(active);
                }

                _objectsActive = active;
            }
        }
    }
}
