/*
 * Watches display brightness and Bluetooth radio state and forwards changes through
 * SystemPropertyChangedRiser.SystemPropertyChangedEvent as a name plus an integer value. The
 * brightness notifier subscribes to the WMI class WmiMonitorBrightnessEvent and reports each
 * event's Brightness property under "brightness". The Bluetooth notifier looks up the first
 * Bluetooth radio after an access check, caches it, and reports its state under "bluetooth".
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Vlog = Evritra.Voice.Common.Logger;
using Windows.Devices.Radios;
using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.Common;

namespace Evritra.Voice.ActionEngine
{
    internal class BrightnessChangedNotifier : SystemPropertyChangedNotifier
    {
        private static readonly string ClassName = "BrightnessChangedNotifier";
        /// <summary>
        /// The field is static, so every BrightnessChangedNotifier instance shares one watcher.
        /// Register assigns a new watcher each time it runs while unregistered.
        /// </summary>
        private static ManagementEventWatcher _watcher = null;
        public override string PropertyName => "BrightnessValue";

        public override bool Register()
        {
            try
            {
                if (IsRegistered)
                {
                    return true;
                }

                _watcher = new ManagementEventWatcher(@"root\WMI",
                    "SELECT * FROM WmiMonitorBrightnessEvent");
                _watcher.EventArrived += OnEventArrived;
                _watcher.Start();
                IsRegistered = true;
                return true;
            }
            catch (Exception e)
            {
                Vlog.Instance.Error(ClassName, nameof(Register), "Exception={0}", e.Message);
            }

            IsRegistered = false;

            return false;
        }

        public override void Unregister()
        {
            try
            {
                if (!IsRegistered)
                {
                    return;
                }

                if (_watcher != null)
                {
                    _watcher.EventArrived -= OnEventArrived;
                    _watcher.Stop();
                }

                IsRegistered = false;

                Vlog.Instance.Info(ClassName, nameof(Unregister), "End");
            }
            catch (Exception e)
            {
                Vlog.Instance.Error(ClassName, nameof(Unregister), "Exception={0}", e.Message);
            }
        }

        /// <summary>
        /// Runs on a thread supplied by ManagementEventWatcher. A missing property or an unparsable
        /// value is logged here instead of propagating out of the WMI callback.
        /// </summary>
        private void OnEventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                string brightness = e.NewEvent.Properties["Brightness"].Value.ToString();
                // Subscribers receive the brightness level as an int under the key "brightness",
                // and with no subscriber nothing is raised.
                SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke("brightness", int.Parse(brightness));
            }
            catch (Exception ex)
            {
                Vlog.Instance.Error(ClassName, nameof(OnEventArrived), "Exception={0}", ex.Message);
            }
        }
    }

    internal class BluetoothChangedNotifier : SystemPropertyChangedNotifier
    {
        private static readonly string ClassName = "BrightnessChangedNotifier";
        private Radio _radio;
        public override string PropertyName => "BluetoothRadioOnOff";
        
        /// <summary>
        /// getting bluetooth radio
        /// </summary>
        private async Task<Radio> GetBluetoothRadio()
        {
            if (!await BluetoothRadioController.Instance.CheckRadioAccess())
            {
                return null;
            }

            // Only the first radio of kind Bluetooth is returned, and a denied access check or the
            // absence of a Bluetooth radio yields null.
            var radios = await Radio.GetRadiosAsync();
            foreach (var radio in radios)
            {
                if (radio.Kind == RadioKind.Bluetooth)
                {
                    return radio;
                }
            }

            return null;
        }

        private async Task<Radio> LoadBluetoothRadio()
        {
            Radio radio = await GetBluetoothRadio();
            // The field is overwritten with the lookup result, including null, so a failed lookup
            // clears any radio cached earlier.
            return _radio = radio;
        }

        private void OnStateChanged(Radio sender, object args)
        {
            // The value is the RadioState enum cast to int, so On arrives as 1 and Off as 2.
            SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke(
                "bluetooth", (int)sender.State);
        }
    }
}
