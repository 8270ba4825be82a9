using Rewired;
using Rewired.Data;
using TalviNix.Input;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The game's input layer on the Rewired stand-in.</summary>
    public class InputTests
    {
        public InputTests()
        {
            Host.Boot();
            Host.LogToConsole = false;
        }

        /// <summary>Sets Rewired up as the managers scene's Rewired Input Manager object does.</summary>
        private static void _StartRewired(UserData data)
        {
            Host.RegisterScene("Managers", () =>
            {
                new GameObject("Rewired Input Manager").AddComponent<Rewired.InputManager>().userData = data;
            });
            Host.LoadScene("Managers");
            Host.Frame();
        }

        [Fact]
        public void ObjectsHiddenForPadsShowWithTheKeyboardAndHideOncePadIsUsed()
        {
            _StartRewired(new UserData());
            var prompt = new GameObject("KeyboardPrompt");
            var holder = new GameObject("Enabler");
            holder.SetActive(false);
            var enabler = holder.AddComponent<ActiveControllerObjectEnabler>();
            enabler.objectsToHide = new[] { prompt };
            enabler.hideForControllerType = ControllerType.Joystick;
            holder.SetActive(true);
            Assert.True(prompt.activeSelf);

            var pad = ReInput.controllers.ConnectJoystick("Pad", System.Guid.Empty);
            pad.SetElementValue(6, 1f);
            Host.Frame();
            Assert.False(prompt.activeSelf);

            ReInput.controllers.Keyboard.SetElementValue(32, 1f);
            Host.Frame();
            Assert.True(prompt.activeSelf);
        }
    }
}
