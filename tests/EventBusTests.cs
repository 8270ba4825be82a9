using System;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The event bus of a mode's managers, as the start's lobby loads them: string-keyed listeners get the payload a sender raises.</summary>
    public class EventBusTests : GameAtMenu
    {
        [Fact]
        public void ARegisteredListenerGetsTheRaisedPayloadAndAnUnregisteredOneDoesNot()
        {
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(() => GameManagers.Events != null, 600));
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
