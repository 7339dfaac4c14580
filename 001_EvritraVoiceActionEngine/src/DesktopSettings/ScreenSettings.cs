/*
 * Reads and sets screen brightness through the WMI classes in root\WMI. GetBrightness returns the
 * first CurrentBrightness value any monitor reports, or null when none reports one or the query
 * fails. SetBrightness calls WmiSetBrightness on every WmiMonitorBrightnessMethods instance. Both
 * log a ManagementException raised while enumerating instead of passing it on.
 */
using System;
using System.Management;

using Evritra.Voice.Common;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    public static class ScreenSettings
    {
        static readonly string ClassName = nameof(ScreenSettings);
        public static byte? GetBrightness()
        {
            var vReturn = new ManagementScope(@"root\WMI");
            var vQuery = new SelectQuery("SELECT CurrentBrightness from WmiMonitorBrightness");
            using (var vSearcher = new ManagementObjectSearcher(vReturn, vQuery))
            using (var vCollection = vSearcher.Get())
            {
                // The try surrounds only the enumeration; an exception thrown by the scope, query
                // or Get() calls above is not caught here.
                try
                {
                    foreach (ManagementObject vObj in vCollection)
                    {
                        foreach (var vProperty in vObj.Properties)
                        {
                            if (vProperty.Name == "CurrentBrightness")
                            {
                                // Returns on the first match, so with several monitors only the
                                // first one's value is used; the cast unboxes the value WMI
                                // reports as an 8-bit integer.
                                return (byte)vProperty.Value;
                            }
                        }
                    }
                }
                catch (ManagementException)
                {
                    Logger.Instance.Error(ClassName, nameof(GetBrightness), "Exception caught in GetBrightness. No screens support brightness controls");                
                }
            }

            return null;
        }

        public static bool SetBrightness(byte targetBrightness)
        {
            var vReturn = new ManagementScope(@"root\WMI");
            // A query made of a bare class name selects all instances of that class.
            var vQuery = new SelectQuery("WmiMonitorBrightnessMethods");
            using (var managementSearcher = new ManagementObjectSearcher(vReturn, vQuery))
            using (var vCollection = managementSearcher.Get())
            {
                try
                {
                    foreach (ManagementObject vObj in vCollection)
                    {
                        // The first argument is the timeout, passed as uint.MaxValue, and the
                        // second is the brightness level to set.
                        vObj.InvokeMethod("WmiSetBrightness", new object[] { uint.MaxValue, targetBrightness });
                    }
                    // Also reached when the collection is empty, so true does not show that any
                    // monitor was changed.
                    return true;
                }
                catch (ManagementException)
                {
                    Logger.Instance.Error(ClassName, nameof(SetBrightness), "Exception caught in GetBrightness. No screens support brightness controls");
                    return false;
                }
            }
        }
    }
}
