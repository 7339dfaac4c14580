// Stand-in for the WinRT Windows.Devices.Radios: the machine's radios. No radio device is
// reachable here, so the list is empty.
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.Devices.Radios
{
    public enum RadioKind { Other = 0, WiFi = 1, MobileBroadband = 2, Bluetooth = 3, FM = 4 }

    public enum RadioState { Unknown = 0, On = 1, Off = 2, Disabled = 3 }

    public enum RadioAccessStatus { Unspecified = 0, Allowed = 1, DeniedByUser = 2, DeniedBySystem = 3 }

    public class Radio
    {
        public RadioKind Kind { get; private set; }
        public RadioState State { get; private set; }
        public string Name { get; private set; }

        public event Windows.Foundation.TypedEventHandler<Radio, object> StateChanged;

        public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            return AsyncOperation<IReadOnlyList<Radio>>.FromResult(new List<Radio>());
        }

        public static IAsyncOperation<RadioAccessStatus> RequestAccessAsync()
        {
            // This always gives Allowed, with none of the user or system consent checks Windows
            // makes.
            return AsyncOperation<RadioAccessStatus>.FromResult(RadioAccessStatus.Allowed);
        }

        public IAsyncOperation<RadioAccessStatus> SetStateAsync(RadioState value)
        {
            if (State != value)
            {
                State = value;
                StateChanged?.Invoke(this, null);
            }
            return AsyncOperation<RadioAccessStatus>.FromResult(RadioAccessStatus.Allowed);
        }
    }
}

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
