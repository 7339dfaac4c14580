/*
 * Keeps one lazily created instance that reports and switches the Bluetooth radio through the
 * WinRT Radio API. Each public query first requests radio access through CheckRadioAccess and then
 * looks up the first radio of kind Bluetooth through GetBluetoothRadio. Denied access and a
 * missing radio both come out as null there and as false in the public results. No radio object is
 * kept between calls, so every call enumerates the radios again and reads their current state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Windows.Devices.Radios;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    /// <summary>
    /// Turns the Bluetooth radio on and off through the WinRT radio API.
    /// </summary>
    public class BluetoothRadioController
    {
        private static readonly string ClassName = "BluetoothRadioController";
        /// <summary>
        /// Stays null until the first read of Instance creates it.
        /// </summary>
        private static BluetoothRadioController _instance;
        private static readonly object _lock = new object();

        public static BluetoothRadioController Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new BluetoothRadioController();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the object.
        /// </summary>
        private BluetoothRadioController()
        {
        }

        /// <summary>
        /// True when this app may control the radios.
        /// </summary>
        public async Task<bool> CheckRadioAccess()
        {
            try
            {
                // Access is requested again on every call; the status is not cached.
                RadioAccessStatus access = await Radio.RequestAccessAsync();
                if (access != RadioAccessStatus.Allowed)
                {
                    Logger.Instance.Warn(ClassName, nameof(CheckRadioAccess), $"Radio access: {access}");
                }
                return access == RadioAccessStatus.Allowed;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(CheckRadioAccess), "Exception: " + e.Message);
                // A failure while asking is treated the same as denied access.
                return false;
            }
        }

        private async Task<Radio> GetBluetoothRadio()
        {
            // Without access the radios are not listed, and callers read the null as "no radio".
            if (!await CheckRadioAccess())
            {
                return null;
            }
            var radios = await Radio.GetRadiosAsync();
            // Only the first Bluetooth radio is used; null when none is listed.
            return radios.FirstOrDefault(r => r.Kind == RadioKind.Bluetooth);
        }

        /// <summary>
        /// True when the machine has a Bluetooth radio this app may control.
        /// </summary>
        public async Task<bool> GetBluetoothCapability()
        {
            return await GetBluetoothRadio() != null;
        }

        /// <summary>
        /// True when the Bluetooth radio is on.
        /// </summary>
        public async Task<bool> GetBluetoothStatus()
        {
            Radio radio = await GetBluetoothRadio();
            // A null radio, whether from no access or no hardware, reads as off.
            return radio != null && radio.State == RadioState.On;
        }

        /// <summary>
        /// Turns the radio on or off; true when the radio reports the requested state after.
        /// </summary>
        public async Task<bool> SetBluetoothStatus(bool on)
        {
            try
            {
                Radio radio = await GetBluetoothRadio();
                if (radio == null)
                {
                    return false;
                }
                // SetStateAsync returns an access status, not the new state, so the state is read
                // back from the radio below.
                RadioAccessStatus access = await radio.SetStateAsync(on ? RadioState.On : RadioState.Off);
                Logger.Instance.Info(ClassName, nameof(SetBluetoothStatus), $"on={on}, access={access}, state={radio.State}");
                // Success needs both allowed access and a State that matches the request. For
                // example, on=true with State On gives true, and on=false with State still On
                // gives false.
                return access == RadioAccessStatus.Allowed && (radio.State == RadioState.On) == on;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(SetBluetoothStatus), "Exception: " + e.Message);
                return false;
            }
        }
    }
}
