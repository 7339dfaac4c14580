using System;
using System.IO;

namespace Evritra.Voice.Util
{
    /// <summary>
    /// Where the assistant keeps its user data files: the same folder as the client configuration.
    /// The folder is made on first use of a file name.
    /// </summary>
    public static class Paths
    {
        public static string DataFolder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra", "QUATAVIK");

        public static string SettingsProfilesFilename => InDataFolder("SettingsProfiles.json");
        public static string WindowLayoutsFilename => InDataFolder("WindowLayouts.json");
        public static string ApplicationAliasFilename => InDataFolder("ApplicationAlias.json");

        private static string InDataFolder(string fileName)
        {
            Directory.CreateDirectory(DataFolder);
            return Path.Combine(DataFolder, fileName);
        }
    }
}
