using System.Collections.ObjectModel;
using NAudio.CoreAudioApi;
using Xunit;

namespace IxtaNix.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Integrated and NotDetected take DisplayText, Bluetooth takes BTName when it is set, and
        /// USB keeps the full name. Without a BTName, both Bluetooth kinds expect "WH-1000 " with
        /// the trailing space kept.
        /// </summary>
        [Theory]
        [InlineData(DeviceType.Integrated, null, "Headphones")]
        [InlineData(DeviceType.NotDetected, null, "Headphones")]
        [InlineData(DeviceType.Bluetooth, "My Buds", "My Buds")]
        [InlineData(DeviceType.Bluetooth, null, "WH-1000 ")]
        [InlineData(DeviceType.BluetoothHandsFree, null, "WH-1000 ")]
        [InlineData(DeviceType.USB, null, "WH-1000 Stereo")]
        public void FriendlyNameDependsOnDeviceType(DeviceType type, string btName, string expected)
        {
            Device device = new Device("id", "WH-1000 Stereo", DeviceState.Active)
            {
                DeviceType = type,
                DisplayText = "Headphones",
                BTName = btName,
            };
            // The hands-free case sets FriendlyName directly, and still expects the same "WH-1000
            // " the stereo name gives.
            if (type == DeviceType.BluetoothHandsFree)
            {
                device.FriendlyName = "WH-1000 Hands-Free";
            }

            Assert.Equal(expected, device.FriendlyName);
        }

        [Fact]
        public void DevicesWithOneIdCountAsOne()
        {
            ObservableCollection<Device> devices = new ObservableCollection<Device>
            {
                new Device("{0.0.0.00000000}.{a}", "Speakers", DeviceState.Active)
            };

            // Equality goes by id alone: the name and state differ here, yet this device counts as
            // already in the list.
            Device unplugged = new Device("{0.0.0.00000000}.{a}", "Headphones", DeviceState.Unplugged);
            Assert.Contains(unplugged, devices);
            Assert.True(Equals(devices[0], unplugged));
            // Matching the listed device leaves this instance's own state as it was.
            Assert.Equal(DeviceState.Unplugged, unplugged.State);
            // A different id is a different device, even with the same name and state.
            Assert.DoesNotContain(new Device("{0.0.0.00000000}.{b}", "Speakers", DeviceState.Active), devices);
        }
    }
}
