// Stand-in for the WinRT Windows.Management.Deployment and Windows.ApplicationModel package
// types: no package store exists off Windows, so every query finds no installed package.
using System.Collections.Generic;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        public IEnumerable<Package> FindPackages(string packageFamilyName)
        {
            return new List<Package>();
        }
    }
}

namespace Windows.ApplicationModel
{
    public class Package
    {
    }
}
