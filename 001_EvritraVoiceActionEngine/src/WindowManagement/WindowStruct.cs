/*
 * Declares window-handling enums and two plain data holders: WC_MonitorInfo keeps a window's size
 * state, PlacementFrac tuple, monitor index and count, and DPI, and WC_OptInfo keeps its text,
 * class name, title and styles.
 */
using Newtonsoft.Json;
using static Evritra.Voice.ActionEngine.Native;

namespace Evritra.Voice.ActionEngine.WindowManagement
{
    public enum MonitorEnumeration
    {
        [JsonProperty("primaryDesktop")]
        PrimaryDesktop = 0,
        [JsonProperty("extendedDesktop")]
        ExtendedDesktop = 1,
    }

    public enum RestoreAction
    {
        WindowManipulation = 0,
        Replug = 1,
        NA = 2,
        /// <summary>
        /// Window and LayoutReplug are aliases with the same values as WindowManipulation and
        /// Replug, so they compare equal.
        /// </summary>
        Window = WindowManipulation,
        LayoutReplug = Replug,
    }

    public class WC_MonitorInfo
    {
        public bool IsMaximized;
        public bool IsMinimized;
        public (double, double, double, double) PlacementFrac;
        public int IdxMonitor;
        public int NumMonitors;
        public uint XDpi;
        public uint YDpi;
    }

    public class WC_OptInfo
    {
        public string WindowText;
        public string WindowClassName;
        public string MainWindowTitle;
        public WindowStyle WindowStyle;
        public WindowStyleEx WindowStyleEx;
    }
}
