/*
 * Static machine queries with no shared state: network connectivity through a native wrapper call,
 * the hardware product version through WMI, and package presence through the Windows
 * PackageManager. The two lookups catch exceptions and fall back to an empty string or to false.
 */
using System;
using System.Linq;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace Evritra.Voice.Common
{
    public class WindowHelper
    {
        /// <summary>
        /// isconnected
        /// </summary>
        /// <returns></returns>
        public static bool IsInternetConnected()
        {
            // Receives connection flags from the native call; only its boolean result is used.
            int description = 0;
            if (!NativeWrapper.InternetGetConnectedState(ref description, 0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// get machine version
        /// </summary>
        /// <returns></returns>
        public static string GetMachineVersion()
        {
            string productVer = "";
            try
            {
                // Enum ToString yields the member name, which serves as the WMI class name here
                // and as the property name below.
                WindowsAPIType win32 = WindowsAPIType.Win32_ComputerSystemProduct;
                System.Management.ManagementClass win32System = new System.Management.ManagementClass(win32.ToString());
                System.Management.ManagementObjectCollection win32SystemInstances = win32System.GetInstances();

                // get version
                foreach (System.Management.ManagementObject systemObject in win32SystemInstances)
                {
                    WindowsAPIKeys winver = WindowsAPIKeys.Version;
                    productVer = systemObject[winver.ToString()].ToString();
                    // Only the first instance is read; a missing Version value throws on ToString,
                    // and the result stays empty.
                    break;
                }
            }
            catch (Exception)
            {
            }

            return productVer;
        }

        /// <summary>
        /// Get whether the UWP app is installed
        /// </summary>
        /// <param name="packageFamilyName"></param>
        /// <returns></returns>
        public static bool IsUWPAppInstalled(string packageFamilyName)
        {
            bool isInstallUWP = false;

            try
            {
                PackageManager packageManager = new PackageManager();
                var packages = packageManager.FindPackages(packageFamilyName);
                // True when FindPackages returns any package for this family name; errors are
                // logged and report false.
                if ((packages != null) && (packages.Count<Package>() > 0))
                {
                    isInstallUWP = true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(
                    nameof(WindowHelper), nameof(IsUWPAppInstalled),
                    $"Exception={e.Message}.");
            }

            return isInstallUWP;
        }
    }
}
