using System;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The game's event bus: string-keyed listeners get the payload a sender raises.</summary>
    public class EventBusTests
    {
        public EventBusTests()
        {
            Host.Boot();
            Host.LogToConsole = false;
        }

        [Fact]
        public void ARegisteredListenerGetsTheRaisedPayloadAndAnUnregisteredOneDoesNot()
        {
            new GameObject("Events").AddComponent<EventsManager>();
            IEventData received = null;
            int unregisteredCalls = 0;
            Action<IEventData> listener = data => received = data;
            Action<IEventData> removed = data => unregisteredCalls++;
            GameManagers.Events.RegisterCallback(Events.c_multiKill, listener);
            GameManagers.Events.RegisterCallback(Events.c_multiKill, removed);
            GameManagers.Events.UnregisterCallback(Events.c_multiKill, removed);

            var payload = Events.MultikillEventData.Create(null, 3);
            GameManagers.Events.Trigger(Events.c_multiKill, payload);

            Assert.Same(payload, received);
            Assert.Equal(3, (received as Events.MultikillEventData).killCount);
            Assert.Equal(0, unregisteredCalls);
        }
    }
}
