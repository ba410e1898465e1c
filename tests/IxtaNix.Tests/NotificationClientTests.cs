using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NotificationThread;
using Xunit;

namespace IxtaNix.Tests
{
    public class NotificationClientTests
    {
        [Fact]
        public void NotificationsReachTheHandlers()
        {
            string changedId = null;
            // These start values differ from every value passed below, so each assertion shows
            // that a handler ran.
            DeviceState changedState = DeviceState.All;
            string defaultId = null;
            DataFlow defaultFlow = DataFlow.All;
            Role defaultRole = Role.Console;
            NotificationClient client = new NotificationClient();
            client.StateChanged = (id, state) => { changedId = id; changedState = state; };
            client.ChangedEndPoint = (flow, role, id) => { defaultFlow = flow; defaultRole = role; defaultId = id; };
            // Calls go through the interface, as the audio system makes them.
            IMMNotificationClient windows = client;

            windows.OnDeviceStateChanged("a", DeviceState.Unplugged);
            Assert.Equal(("a", DeviceState.Unplugged), (changedId, changedState));
            // Adding and removing a device are reported as state changes, to Active and
            // NotPresent.
            windows.OnDeviceAdded("b");
            Assert.Equal(("b", DeviceState.Active), (changedId, changedState));
            windows.OnDeviceRemoved("c");
            Assert.Equal(("c", DeviceState.NotPresent), (changedId, changedState));
            windows.OnDefaultDeviceChanged(DataFlow.Capture, Role.Communications, "d");
            Assert.Equal((DataFlow.Capture, Role.Communications, "d"), (defaultFlow, defaultRole, defaultId));
        }

        [Fact]
        public void UnsetHandlersAreSkipped()
        {
            // No handlers are set. The test passes as long as these calls don't throw.
            IMMNotificationClient windows = new NotificationClient();

            windows.OnDeviceAdded("a");
            windows.OnDefaultDeviceChanged(DataFlow.Render, Role.Multimedia, "a");
        }
    }
}
