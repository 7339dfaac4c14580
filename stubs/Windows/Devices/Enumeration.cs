// Stand-in for the WinRT Windows.Devices.Enumeration: device lookup. No device interface store is
// reachable here, so a search finds no device.
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass { All = 0, AudioCapture = 1, AudioRender = 2, PortableStorageDevice = 3, VideoCapture = 4 }

    public class EnclosureLocation
    {
        public bool InLid { get; set; }
    }

    public class DeviceInformation
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public EnclosureLocation EnclosureLocation { get; set; }

        public static IAsyncOperation<IReadOnlyList<DeviceInformation>> FindAllAsync(DeviceClass deviceClass)
        {
            return AsyncOperation<IReadOnlyList<DeviceInformation>>.FromResult(new List<DeviceInformation>());
        }
    }
}
