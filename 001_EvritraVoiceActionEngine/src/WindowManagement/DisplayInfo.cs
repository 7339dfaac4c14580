using System;
using System.Windows;

namespace Evritra.Voice.ActionEngine.WindowManagement
{
    /// <summary>
    /// One monitor as WindowManager found it: its place among the monitors (ordered left to right,
    /// then top to bottom), its bounds and work area in physical pixels, and its DPI.
    /// </summary>
    public class DisplayInfo
    {
        public IntPtr MonitorHandle { get; set; }
        public int MonitorIndex { get; set; }
        /// <summary>
        /// The device id of the monitor, the same after it is unplugged and plugged in again.
        /// </summary>
        public string MonitorDeviceID { get; set; }
        public string DeviceName { get; set; }
        public bool IsPrimary { get; set; }
        public Rect Bounds { get; set; }
        public Rect WorkArea { get; set; }
        public double Left => Bounds.Left;
        public double Top => Bounds.Top;
        public uint XDpi { get; set; }
        public uint YDpi { get; set; }

        public override string ToString()
        {
            return $"Monitor {MonitorIndex} ({MonitorDeviceID}{(IsPrimary ? ", primary" : "")}): bounds={Bounds}, workArea={WorkArea}, dpi={XDpi}x{YDpi}";
        }
    }
}
