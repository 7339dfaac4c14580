/*
 * Reads the machine's product serial number through WMI and returns "" instead of throwing.
 */
using System;
using System.Management;

namespace Evritra.Voice.Common
{
    public static partial class NativeWrapper
    {
        /// <summary>
        /// The machine's product serial number (WMI Win32_ComputerSystemProduct.IdentifyingNumber),
        /// or "" when it can't be read.
        /// </summary>
        public static string GetProductSN()
        {
            try
            {
                using (ManagementClass product = new ManagementClass(WindowsAPIType.Win32_ComputerSystemProduct.ToString()))
                {
                    foreach (ManagementObject instance in product.GetInstances())
                    {
                        // Only the first instance is read. A missing property gives "", and
                        // surrounding spaces are trimmed.
                        return instance["IdentifyingNumber"]?.ToString().Trim() ?? "";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(NativeWrapper), nameof(GetProductSN), "Exception={0}", ex.Message);
            }
            // This is reached when WMI returns no instance or when the query throws.
            return "";
        }
    }
}
