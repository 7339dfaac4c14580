// Stand-in for the WinRT Windows.Management.Deployment and Windows.ApplicationModel package
// types: no package store exists off Windows, so every query finds no installed package.
using System.Collections.Generic;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        /// <summary>
        /// Each query here gives an empty list for any argument, where Windows lists the matching
        /// installed packages.
        /// </summary>
        public IEnumerable<Package> FindPackages(string packageFamilyName)
        {
            return new List<Package>();
        }

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            return new List<Package>();
        }

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
        {
            return new List<Package>();
        }
    }
}

namespace Windows.ApplicationModel
{
    public class Package
    {
        public Windows.Storage.StorageFolder InstalledLocation { get; }

        public Windows.Foundation.IAsyncOperation<global::System.Collections.Generic.IReadOnlyList<Windows.ApplicationModel.Core.AppListEntry>> GetAppListEntriesAsync()
        {
            return Windows.Foundation.AsyncOperation<global::System.Collections.Generic.IReadOnlyList<Windows.ApplicationModel.Core.AppListEntry>>.FromResult(new List<Windows.ApplicationModel.Core.AppListEntry>());
        }
    }
}
