/*
 * Converts lengths between 96-DPI units and device pixels using the horizontal DPI of a Graphics
 * context for the whole screen. GetScaleValue multiplies by DpiX/96 and GetDPIValue divides by it,
 * so at 144 DPI a value of 10 becomes 15, and 15 goes back to 10.
 */
using System;
using System.Windows.Forms;

namespace Evritra.Voice.VoiceViewModel
{
    class MonitorDPIManager
    {
        public static double GetScaleValue(double originalValue)
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                var dpiX = g.DpiX / 96;
                var dpiY = g.DpiY / 96;
                return originalValue * dpiX;
            }
        }

        public static double GetDPIValue(double originalValue)
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                var dpiX = g.DpiX / 96;
                var dpiY = g.DpiY / 96;
                return originalValue / dpiX;
            }
        }
    }
}
