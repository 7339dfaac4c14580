using System;
using System.IO;
using System.Text;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The client's read of the service's config file (config.ini in the service's folder).
    /// </summary>
    public static partial class NativeWrapper
    {
        public static readonly string LVAConfigFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra\\QUATAVIK\\srv\\"), "config.ini");

        public static string ClientReadProfileFromLVAconf(string section, string key, string def)
        {
            StringBuilder value = new StringBuilder(1024);
            GetPrivateProfileString(section, key, def, value, 1024, LVAConfigFile);
            return value.ToString();
        }
    }
}
