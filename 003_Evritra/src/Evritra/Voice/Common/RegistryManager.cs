using System;
using System.Linq;
using Microsoft.Win32;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Values the assistant reads from the registry: where the apps it launches are installed and
    /// where the main client's ball was last put.
    /// </summary>
    public static class RegistryManager
    {
        private const string ClassName = nameof(RegistryManager);

        private const string PCManagerKey64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Evritra\PcManager\";
        private const string PCManagerKey32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\PcManager\";
        private const string PCManagerPathValue = "EvritraInstallPath";

        private const string UninstallKey64 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string UninstallKey32 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string KuwoDisplayName = "酷我音乐";

        private const string QuatavikKey = @"SOFTWARE\Evritra\quatavik";
        private const string BallPositionValue = "BallPosition";

        /// <summary>
        /// The install folder of the PC manager that holds the main client, null if not installed.
        /// </summary>
        public static string GetPCManagerInstallPath()
        {
            try
            {
                string path = Registry.GetValue(PCManagerKey64, PCManagerPathValue, null) as string;
                if (string.IsNullOrEmpty(path))
                {
                    path = Registry.GetValue(PCManagerKey32, PCManagerPathValue, null) as string;
                }
                return string.IsNullOrEmpty(path) ? null : path;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "GetPCManagerInstallPath", "Failed for {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// The program of the music app as its uninstall entry names it (DisplayIcon, else the
        /// install folder), null if not installed.
        /// </summary>
        public static string GetKuwoInstallLocation()
        {
            foreach (string keyName in new[] { UninstallKey64, UninstallKey32 })
            {
                try
                {
                    using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(keyName))
                    {
                        if (uninstall == null)
                        {
                            continue;
                        }
                        foreach (string name in uninstall.GetSubKeyNames())
                        {
                            using (RegistryKey app = uninstall.OpenSubKey(name))
                            {
                                string displayName = app?.GetValue("DisplayName") as string;
                                if (displayName == null || !displayName.Contains(KuwoDisplayName))
                                {
                                    continue;
                                }
                                string location = (app.GetValue("DisplayIcon") as string)?.Split(',').First().Trim('"');
                                return string.IsNullOrEmpty(location) ? app.GetValue("InstallLocation") as string : location;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "GetKuwoInstallLocation", "Failed for {0}", e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// The ball's last left, top, width and height, saved as "left,top,width,height" under the
        /// user's quatavik key; null when none is saved.
        /// </summary>
        public static double[] GetBallPosition()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(QuatavikKey))
            {
                string value = key?.GetValue(BallPositionValue) as string;
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }
                return value.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            }
        }
    }
}
