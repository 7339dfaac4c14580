using System;
using System.Diagnostics;
using System.IO;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The system calls of the service: its config file, launching the user's apps, and whether a
    /// Store app is installed.
    /// </summary>
    public static partial class NativeWrapper
    {
        /// <summary>
        /// The service's INI file, set by InitConfigFile.
        /// </summary>
        public static string ServiceConfigFile { get; private set; }

        /// <summary>
        /// Makes the service's folder and its INI file (config.ini) there, if missing.
        /// </summary>
        public static bool InitConfigFile(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                ServiceConfigFile = Path.Combine(path, "config.ini");
                if (!File.Exists(ServiceConfigFile))
                {
                    File.Create(ServiceConfigFile).Close();
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(NativeWrapper), nameof(InitConfigFile), "Failed for {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts the program file with the arguments param for the signed-in user, with the
        /// user's full rights when elevated; true once it is started.
        /// </summary>
        public static bool LaunchAppInUser(string file, string param, bool elevated)
        {
            try
            {
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                {
                    Logger.Instance.Error(nameof(NativeWrapper), nameof(LaunchAppInUser), "No file {0}", file);
                    return false;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(file, param ?? string.Empty)
                {
                    UseShellExecute = elevated,
                    Verb = elevated ? "runas" : string.Empty,
                    WorkingDirectory = Path.GetDirectoryName(file),
                };
                return Process.Start(startInfo) != null;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(NativeWrapper), nameof(LaunchAppInUser), "Failed for {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// LaunchAppInUser with the user's full (administrator) rights.
        /// </summary>
        public static bool LaunchAdminAppInUser(string file, string param)
        {
            return LaunchAppInUser(file, param, true);
        }

        /// <summary>
        /// Whether the Store app of the package family is installed.
        /// </summary>
        public static bool IsUwpAppInstalled(string packageFamilyName)
        {
            return WindowHelper.IsUWPAppInstalled(packageFamilyName);
        }
    }
}
