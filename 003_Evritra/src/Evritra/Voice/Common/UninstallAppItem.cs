namespace Evritra.Voice.Common
{
    /// <summary>
    /// An installed app that can be uninstalled: a desktop app from the machine uninstall keys
    /// (DisplayName ... UninstallString) or a Store app from the user's app data (Package* and the
    /// SplashScreen values, with the resolved ActualAppName/ActualImage).
    /// </summary>
    public class UninstallAppItem
    {
        public AppType Type { get; set; }

        /// <summary>
        /// Lowercase pinyin of the display name, the key the spoken name is matched against.
        /// </summary>
        public string DisplayNamePinyin { get; set; }

        #region Desktop
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string InstallLocation { get; set; }
        public string UninstallString { get; set; }
        #endregion

        #region UWP
        public string PackageFamilyName { get; set; }
        public string PackageFullName { get; set; }
        public string AppName { get; set; }
        public string BackgroundColor { get; set; }
        public string Image { get; set; }
        public string ActualAppName { get; set; }
        public string ActualImage { get; set; }

        /// <summary>
        /// Package details filled in by the uninstall view before it is shown.
        /// </summary>
        public UWPAppxPackageItem PackageItem { get; set; }
        #endregion
    }
}
