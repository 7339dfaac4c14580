/*
 * Reads and writes the client's string settings in one INI file under the user's local application
 * data, using the profile functions of NativeWrapper. All callers share one lazily created
 * instance. Write calls Init first, so the settings folder exists before the file is written. Read
 * turns a missing value into null only when the caller gives no default.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The client's settings: an INI file of sections and keys in the user's application data.
    /// </summary>
    public class ClientConfigManager
    {
        private const string ClassName = nameof(ClientConfigManager);
        private static readonly object _slock = new object();
        private static ClientConfigManager _sInstance;

        public static ClientConfigManager Instance
        {
            get
            {
                lock (_slock)
                {
                    // The instance is created on first access inside the lock, so all threads get
                    // the same object.
                    return _sInstance ?? (_sInstance = new ClientConfigManager());
                }
            }
        }

        /// <summary>
        /// The full path is LocalApplicationData\Evritra\QUATAVIK\ClientConfig.ini and is fixed
        /// when the instance is built.
        /// </summary>
        public string ConfigFilePath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra", "QUATAVIK", "ClientConfig.ini");

        /// <summary>
        /// Makes sure the settings folder exists, so that the first Write can create the file.
        /// </summary>
        public void Init()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            }
            catch (Exception e)
            {
                // The error is only logged; if the folder is still missing, the following write
                // fails and Write returns false.
                Logger.Instance.Error(ClassName, MethodBase.GetCurrentMethod().Name, "Failed for {0}", e.Message);
            }
        }

        public string Read(string section, string key, string defaultValue = null)
        {
            StringBuilder value = new StringBuilder(1024);
            // Values longer than 1023 characters come back truncated to that length.
            NativeWrapper.GetPrivateProfileString(section, key, defaultValue, value, 1024, ConfigFilePath);
            // With no default, an absent key or an empty value gives null; with a default of "",
            // the same cases give "".
            return defaultValue == null && value.Length == 0 ? null : value.ToString();
        }

        public bool Write(string section, string key, string value)
        {
            // Init runs on every write, so a settings folder deleted while the client runs is
            // created again.
            Init();
            return NativeWrapper.WritePrivateProfileString(section, key, value, ConfigFilePath);
        }
    }
}
