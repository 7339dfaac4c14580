namespace Evritra.Voice.Common
{
    /// <summary>
    /// The details of an installed Store package as Get-AppxPackage reports them.
    /// </summary>
    public class UWPAppxPackageItem
    {
        public string Name { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string InstallLocation { get; set; }
    }
}
