using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Whether this process runs from a Store (UWP) package.
    /// </summary>
    public static partial class NativeWrapper
    {
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        /// <summary>
        /// True when the process has a package identity; false outside a package, and where
        /// Windows has no package API.
        /// </summary>
        public static bool IsUwpApp()
        {
            try
            {
                int length = 0;
                return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(NativeWrapper), nameof(IsUwpApp), "Failed for {0}", e.Message);
                return false;
            }
        }
    }
}
