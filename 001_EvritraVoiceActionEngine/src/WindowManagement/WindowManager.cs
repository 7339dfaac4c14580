using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Evritra.Voice.Common;
using Microsoft.Win32;

namespace Evritra.Voice.ActionEngine.WindowManagement
{
    /// <summary>
    /// Knows the desktop's windows and monitors: the foreground window, the monitors, and moving,
    /// snapping, maximizing and minimizing windows. WinEvent hooks, run on a thread of their own
    /// with a message loop, raise the window events; display changes raise MonitorUpdatedEvent.
    /// It also remembers the last restorable action (a window moved by voice, a monitor replug)
    /// so that "restore" can undo it.
    /// </summary>
    public class WindowManager
    {
        private static readonly string className = "WindowManager";
        private static WindowManager _sInstance;
        private static readonly object _sLock = new object();

        /// <summary>
        /// How long a window manipulation or a monitor replug counts as recent for restoring.
        /// </summary>
        private static readonly TimeSpan RecentTimeout = TimeSpan.FromMinutes(2);

        private const int OBJID_WINDOW = 0;
        private const int CHILDID_SELF = 0;
        private const int MONITOR_DEFAULTTONEAREST = 2;

        /// <summary>
        /// Shell windows that are never the user's window of interest.
        /// </summary>
        private static readonly HashSet<string> ShellClassNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Shell_TrayWnd", "Shell_SecondaryTrayWnd", "Progman", "WorkerW", "NotifyIconOverflowWindow",
        };

        private readonly object _lock = new object();
        private readonly Dictionary<IntPtr, WindowWrapper> _windows = new Dictionary<IntPtr, WindowWrapper>();
        private readonly HashSet<IntPtr> _knownTopLevel = new HashSet<IntPtr>();
        private List<DisplayInfo> _monitors = new List<DisplayInfo>();
        private readonly List<WinEventHook> _hooks = new List<WinEventHook>();
        private IntPtr _lastRelevantForeground = IntPtr.Zero;
        private readonly int _ownProcessId = Process.GetCurrentProcess().Id;

        private DateTime _lastReplug = DateTime.MinValue;
        private DateTime _lastWindowManipulation = DateTime.MinValue;

        public event EventHandler<IntPtr> ForegroundWindowChanged;
        public event EventHandler<IntPtr> NewWindowOpened;
        public event EventHandler<WindowWrapper> WindowDestroyed;
        public event EventHandler<IntPtr> ForegroundWindowSizeMoveStarted;
        public event EventHandler<IntPtr> ForegroundWindowSizeMoveEnded;
        /// <summary>
        /// Raised after the display settings changed; the argument tells whether the set of
        /// monitors changed.
        /// </summary>
        public event EventHandler<bool> MonitorUpdatedEvent;

        public static WindowManager Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new WindowManager();
                        }
                    }
                }
                return _sInstance;
            }
        }

        private WindowManager()
        {
            try
            {
                RefreshMonitors();
                SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "WindowManager", "Unable to read the monitors: " + e.Message);
            }

            var hookThread = new Thread(RunHooks) { IsBackground = true, Name = "WindowManager hooks" };
            hookThread.SetApartmentState(ApartmentState.STA);
            hookThread.Start();
        }

        #region Events
        /// <summary>
        /// Sets the WinEvent hooks and pumps messages for them until the process ends.
        /// </summary>
        private void RunHooks()
        {
            try
            {
                _hooks.Add(new WinEventHook(OnWinEvent, WinEventHook.EventConstants.EVENT_SYSTEM_FOREGROUND, false));
                _hooks.Add(new WinEventHook(OnWinEvent, WinEventHook.EventConstants.EVENT_SYSTEM_MOVESIZESTART, WinEventHook.EventConstants.EVENT_SYSTEM_MOVESIZEEND, false));
                _hooks.Add(new WinEventHook(OnWinEvent, WinEventHook.EventConstants.EVENT_OBJECT_DESTROY, WinEventHook.EventConstants.EVENT_OBJECT_SHOW, false));
                System.Windows.Forms.Application.Run();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "RunHooks", "Window events are unavailable: " + e.Message);
            }
        }

        private void OnWinEvent(IntPtr hWinEventHook, uint eventType, IntPtr hWnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            if (hWnd == IntPtr.Zero || idObject != OBJID_WINDOW || idChild != CHILDID_SELF)
            {
                return;
            }
            try
            {
                switch (eventType)
                {
                    case WinEventHook.EventConstants.EVENT_SYSTEM_FOREGROUND:
                        if (IsRelevantWindow(hWnd))
                        {
                            _lastRelevantForeground = hWnd;
                            var w = GetWindow(hWnd);
                            if (w != null)
                            {
                                w.LastTimeAsForeground = DateTime.Now;
                            }
                        }
                        ForegroundWindowChanged?.Invoke(this, hWnd);
                        break;
                    case WinEventHook.EventConstants.EVENT_SYSTEM_MOVESIZESTART:
                        ForegroundWindowSizeMoveStarted?.Invoke(this, hWnd);
                        break;
                    case WinEventHook.EventConstants.EVENT_SYSTEM_MOVESIZEEND:
                        ForegroundWindowSizeMoveEnded?.Invoke(this, hWnd);
                        break;
                    case WinEventHook.EventConstants.EVENT_OBJECT_SHOW:
                        bool isNew;
                        lock (_lock)
                        {
                            isNew = Native.GetAncestor(hWnd, 2 /* GA_ROOT */) == hWnd && _knownTopLevel.Add(hWnd);
                        }
                        if (isNew)
                        {
                            NewWindowOpened?.Invoke(this, hWnd);
                        }
                        break;
                    case WinEventHook.EventConstants.EVENT_OBJECT_DESTROY:
                        WindowWrapper destroyed = null;
                        lock (_lock)
                        {
                            _knownTopLevel.Remove(hWnd);
                            if (_windows.TryGetValue(hWnd, out destroyed))
                            {
                                _windows.Remove(hWnd);
                            }
                        }
                        if (destroyed != null)
                        {
                            destroyed.WindowClosed(hWnd);
                            WindowDestroyed?.Invoke(this, destroyed);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "OnWinEvent", $"Handling event {WinEventHook.FindConstantName(typeof(WinEventHook.EventConstants), eventType)} for {hWnd} failed: {e.Message}");
            }
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                string before = MonitorSetKey(_monitors);
                RefreshMonitors();
                bool changed = before != MonitorSetKey(_monitors);
                Logger.Instance.Info(className, "OnDisplaySettingsChanged", $"Display settings changed, monitor set changed={changed}");
                MonitorUpdatedEvent?.Invoke(this, changed);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(className, "OnDisplaySettingsChanged", ex.Message);
            }
        }
        #endregion

        #region Windows
        /// <summary>
        /// The wrapper of a window, made on first request; null when the window cannot be read.
        /// </summary>
        public WindowWrapper GetWindow(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
            {
                return null;
            }
            lock (_lock)
            {
                if (_windows.TryGetValue(hWnd, out WindowWrapper cached) && cached.IsAlive)
                {
                    return cached;
                }
            }
            try
            {
                var w = new WindowWrapper(hWnd);
                lock (_lock)
                {
                    _windows[hWnd] = w;
                }
                return w;
            }
            catch (Exception e)
            {
                Logger.Instance.Warn(className, "GetWindow", $"No window wrapper for {hWnd}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// A window the user works in: visible, not cloaked, top-level, shown in the taskbar, not
        /// the shell's and not this process's own.
        /// </summary>
        private bool IsRelevantWindow(IntPtr hWnd)
        {
            if (!Native.IsWindow(hWnd) || !Native.IsWindowVisible(hWnd) || Native.IsCloaked(hWnd))
            {
                return false;
            }
            if (Native.GetAncestor(hWnd, 2 /* GA_ROOT */) != hWnd)
            {
                return false;
            }
            var exStyle = Native.GetExtendedWindowStyle(hWnd);
            bool appWindow = exStyle.HasFlag(Native.WindowStyleEx.WS_EX_APPWINDOW);
            if (!appWindow && (exStyle.HasFlag(Native.WindowStyleEx.WS_EX_TOOLWINDOW) || Native.GetOwnerWindow(hWnd) != IntPtr.Zero))
            {
                return false;
            }
            if (exStyle.HasFlag(Native.WindowStyleEx.WS_EX_NOACTIVATE))
            {
                return false;
            }
            Native.GetWindowThreadProcessId(hWnd, out uint pid);
            if (pid == _ownProcessId)
            {
                return false;
            }
            return !ShellClassNames.Contains(Native.GetWindowClassName(hWnd) ?? string.Empty);
        }

        /// <summary>
        /// The window the user works in: the foreground window, or when that is not such a window
        /// (the assistant's own, the taskbar), the last one that was, else the topmost one.
        /// </summary>
        public WindowWrapper GetReleventForegroundWindow()
        {
            try
            {
                IntPtr fg = Native.GetForegroundWindow();
                if (IsRelevantWindow(fg))
                {
                    _lastRelevantForeground = fg;
                    return GetWindow(fg);
                }
                if (_lastRelevantForeground != IntPtr.Zero && IsRelevantWindow(_lastRelevantForeground))
                {
                    return GetWindow(_lastRelevantForeground);
                }
                IntPtr top = GetUserVisibleWindows().FirstOrDefault();
                return top == IntPtr.Zero ? null : GetWindow(top);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "GetReleventForegroundWindow", e.Message);
                return null;
            }
        }

        /// <summary>
        /// The user's windows, minimized ones too, topmost first.
        /// </summary>
        public List<IntPtr> GetAllReleventWindowsInZOrder()
        {
            try
            {
                return Native.GetTopLevelWindows().Where(IsRelevantWindow).ToList();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "GetAllReleventWindowsInZOrder", e.Message);
                return new List<IntPtr>();
            }
        }

        /// <summary>
        /// The user's windows that are not minimized, topmost first.
        /// </summary>
        public List<IntPtr> GetUserVisibleWindows()
        {
            return GetAllReleventWindowsInZOrder().Where(h => !Native.IsIconic(h)).ToList();
        }

        /// <summary>
        /// Wrappers of the top-level windows (only the user's windows when relevantOnly), topmost
        /// first; waitWinRT waits for store apps to report their real process.
        /// </summary>
        public List<WindowWrapper> GetAllOpenWindows(bool relevantOnly, bool waitWinRT)
        {
            var list = new List<WindowWrapper>();
            IEnumerable<IntPtr> handles = relevantOnly ? GetAllReleventWindowsInZOrder() : Native.GetTopLevelWindows();
            foreach (IntPtr h in handles)
            {
                try
                {
                    var w = waitWinRT ? new WindowWrapper(h, true) : GetWindow(h);
                    if (w != null && w.IsAlive)
                    {
                        list.Add(w);
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Warn(className, "GetAllOpenWindows", $"Skipping window {h}: {e.Message}");
                }
            }
            return list;
        }

        /// <summary>
        /// Brings the window to the front, restoring it first if minimized and restoreMinimized.
        /// Waits up to timeout (half a second when null) for it to become the foreground window
        /// and tells whether it did.
        /// </summary>
        public static async Task<bool> ForceWindowForeground(IntPtr hWnd, TimeSpan? timeout = null, bool restoreMinimized = true)
        {
            if (hWnd == IntPtr.Zero)
            {
                return false;
            }
            try
            {
                if (restoreMinimized && Native.IsIconic(hWnd))
                {
                    Native.ShowWindow(hWnd, (int)Native.WindowPlacementState.Restore);
                }

                // Windows lets only the thread owning the foreground take it away, so input is
                // attached to that thread for the call.
                uint fgThread = Native.GetWindowThreadProcessId(Native.GetForegroundWindow(), out uint _);
                uint ownThread = Native.GetCurrentThreadId();
                bool attached = fgThread != ownThread && Native.AttachThreadInput(ownThread, fgThread, true);
                try
                {
                    Native.BringWindowToTop(hWnd);
                    Native.SetForegroundWindow(hWnd);
                }
                finally
                {
                    if (attached)
                    {
                        Native.AttachThreadInput(ownThread, fgThread, false);
                    }
                }

                var wait = Stopwatch.StartNew();
                var limit = timeout ?? TimeSpan.FromMilliseconds(500);
                while (Native.GetForegroundWindow() != hWnd && wait.Elapsed < limit)
                {
                    await Task.Delay(20);
                }
                return Native.GetForegroundWindow() == hWnd;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "ForceWindowForeground", $"Unable to bring {hWnd} to front: {e.Message}");
                return false;
            }
        }

        public void ShowDesktop()
        {
            Logger.Instance.Info(className, "ShowDesktop", "Win+D");
            SendKeyInput.KeyCombination(System.Windows.Forms.Keys.D, windows: true);
        }

        public void MinimizeAllWindows()
        {
            foreach (IntPtr h in GetUserVisibleWindows())
            {
                Native.ShowWindow(h, (int)Native.WindowPlacementState.ShowMinNoActive);
            }
        }

        /// <summary>
        /// Puts the window where the layout's window config says: maximized on its monitor, or at
        /// its place on the work area. appIdx is the app's place in the layout, for the log.
        /// </summary>
        public void ResizeOrMaxWindow(WindowWrapper window, WindowConfig wc, int appIdx, bool bringToFront)
        {
            if (window == null || wc == null)
            {
                return;
            }
            Logger.Instance.Info(className, "ResizeOrMaxWindow", $"(appIdx={appIdx}) {window.WindowShortName} to {wc}");
            if (wc.MonitorInfo.IsMaximized)
            {
                DisplayInfo monitor = GetMonitorInfo(wc.MonitorInfo.IdxMonitor, true);
                if (monitor != null && monitor.MonitorIndex != window.IdxMonitor)
                {
                    window.Resize(monitor.WorkArea);
                }
                Native.ShowWindow(window.WindowHandle, (int)Native.WindowPlacementState.Maximize);
            }
            else
            {
                window.Resize(wc.GetRealRect());
            }
            if (bringToFront)
            {
                ForceWindowForeground(window.WindowHandle, TimeSpan.Zero, false).Wait();
            }
        }

        /// <summary>
        /// Snaps the window to a half or quarter of the monitor's work area: left, right, top,
        /// bottom, or a corner such as "top left". An unknown direction snaps nothing.
        /// </summary>
        public bool TrySnapWindowTo(WindowWrapper window, int idxMonitor, string direction)
        {
            DisplayInfo monitor = GetMonitorInfo(idxMonitor < 0 ? window.IdxMonitor : idxMonitor, false);
            (double x, double y, double w, double h)? frac = SnapFraction(direction);
            if (monitor == null || frac == null)
            {
                Logger.Instance.Warn(className, "TrySnapWindowTo", $"Cannot snap to '{direction}' of monitor {idxMonitor}");
                return false;
            }
            Rect wa = monitor.WorkArea;
            var f = frac.Value;
            var target = new Rect(wa.Left + f.x * wa.Width, wa.Top + f.y * wa.Height, f.w * wa.Width, f.h * wa.Height);
            window.RestorableResize(window.CompensateWindowBorders(target));
            return true;
        }

        /// <summary>
        /// The part of a work area a direction names, as fractions (left, top, width, height).
        /// </summary>
        public static (double, double, double, double)? SnapFraction(string direction)
        {
            bool left = false, right = false, top = false, bottom = false;
            foreach (string word in (direction ?? string.Empty).ToLowerInvariant().Split(new[] { ' ', '-', '_', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                switch (word)
                {
                    case "left": left = true; break;
                    case "right": right = true; break;
                    case "top": case "up": case "upper": top = true; break;
                    case "bottom": case "down": case "lower": bottom = true; break;
                    default: return null;
                }
            }
            if ((left && right) || (top && bottom) || !(left || right || top || bottom))
            {
                return null;
            }
            double x = right ? 0.5 : 0, y = bottom ? 0.5 : 0;
            double w = left || right ? 0.5 : 1, h = top || bottom ? 0.5 : 1;
            return (x, y, w, h);
        }

        /// <summary>
        /// Maximizes the window on the monitor (its own when idxMonitor is negative).
        /// </summary>
        public bool TryMaximizeWindowOn(WindowWrapper window, int idxMonitor)
        {
            DisplayInfo monitor = GetMonitorInfo(idxMonitor < 0 ? window.IdxMonitor : idxMonitor, false);
            if (monitor == null)
            {
                Logger.Instance.Warn(className, "TryMaximizeWindowOn", $"No monitor {idxMonitor}");
                return false;
            }
            if (monitor.MonitorIndex != window.IdxMonitor)
            {
                window.RestorableResize(monitor.WorkArea);
            }
            window.Maximize();
            OnRecentRestorableWindowManipulation();
            return true;
        }

        /// <summary>
        /// Moves the window, at its size, to the sides of the monitor's work area the directions
        /// name (left, right, top, bottom, center), centered along an axis no direction names.
        /// </summary>
        public void MoveWindowToDirections(WindowWrapper window, int idxMonitor, List<string> directions)
        {
            DisplayInfo monitor = GetMonitorInfo(idxMonitor, true);
            if (monitor == null)
            {
                return;
            }
            Rect wa = monitor.WorkArea;
            Rect cur = window.WindowRect;
            double w = Math.Min(cur.Width > 0 ? cur.Width : wa.Width / 2, wa.Width);
            double h = Math.Min(cur.Height > 0 ? cur.Height : wa.Height / 2, wa.Height);
            double x = wa.Left + (wa.Width - w) / 2;
            double y = wa.Top + (wa.Height - h) / 2;
            foreach (string word in (directions ?? new List<string>()).SelectMany(d => (d ?? string.Empty).ToLowerInvariant().Split(new[] { ' ', '-', '_', ',' }, StringSplitOptions.RemoveEmptyEntries)))
            {
                switch (word)
                {
                    case "left": x = wa.Left; break;
                    case "right": x = wa.Right - w; break;
                    case "top": case "up": case "upper": y = wa.Top; break;
                    case "bottom": case "down": case "lower": y = wa.Bottom - h; break;
                    case "center": case "middle": x = wa.Left + (wa.Width - w) / 2; y = wa.Top + (wa.Height - h) / 2; break;
                }
            }
            window.RestorableResize(window.CompensateWindowBorders(new Rect(x, y, w, h)));
        }

        public bool TabletModeEnabled
        {
            get
            {
                try
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\ImmersiveShell"))
                    {
                        return key?.GetValue("TabletMode") is int mode && mode == 1;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        #endregion

        #region Monitors
        /// <summary>
        /// The monitors, left to right then top to bottom; a copy the caller may keep.
        /// </summary>
        public List<DisplayInfo> GetMonitorList()
        {
            lock (_lock)
            {
                return new List<DisplayInfo>(_monitors);
            }
        }

        /// <summary>
        /// The monitor of that index; when there is none, the primary monitor if fallBack, else
        /// null.
        /// </summary>
        public DisplayInfo GetMonitorInfo(int idxMonitor, bool fallBack)
        {
            var monitors = GetMonitorList();
            if (idxMonitor >= 0 && idxMonitor < monitors.Count)
            {
                return monitors[idxMonitor];
            }
            return fallBack ? monitors.FirstOrDefault(m => m.IsPrimary) ?? monitors.FirstOrDefault() : null;
        }

        /// <summary>
        /// The primary monitor, or for the extended desktop the first other one; -1 when there is
        /// none.
        /// </summary>
        public int GetMonitorIdxFromEnumeration(MonitorEnumeration monitorEnum)
        {
            var monitors = GetMonitorList();
            var m = monitorEnum == MonitorEnumeration.PrimaryDesktop
                ? monitors.FirstOrDefault(d => d.IsPrimary)
                : monitors.FirstOrDefault(d => !d.IsPrimary);
            return m?.MonitorIndex ?? -1;
        }

        /// <summary>
        /// The outermost monitor on the side a direction names (left, right, top, bottom); -1 for
        /// no or another direction.
        /// </summary>
        public int GetMonitorIdxFromDirection(string direction)
        {
            var monitors = GetMonitorList();
            if (monitors.Count == 0 || string.IsNullOrWhiteSpace(direction))
            {
                return -1;
            }
            switch (direction.Trim().ToLowerInvariant())
            {
                case "left": return monitors.OrderBy(m => m.Bounds.Left).First().MonitorIndex;
                case "right": return monitors.OrderByDescending(m => m.Bounds.Right).First().MonitorIndex;
                case "top": case "up": case "upper": return monitors.OrderBy(m => m.Bounds.Top).First().MonitorIndex;
                case "bottom": case "down": case "lower": return monitors.OrderByDescending(m => m.Bounds.Bottom).First().MonitorIndex;
                default: return -1;
            }
        }

        private void RefreshMonitors()
        {
            var found = new List<DisplayInfo>();
            Native.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr hMonitor, IntPtr hdc, ref Native.RECT rect, IntPtr data) =>
            {
                var mi = new Native.MONITORINFOEX { cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Native.MONITORINFOEX)) };
                if (Native.GetMonitorInfo(hMonitor, ref mi))
                {
                    var dpi = Native.GetMonitorDpi(hMonitor);
                    found.Add(new DisplayInfo
                    {
                        MonitorHandle = hMonitor,
                        DeviceName = mi.szDevice,
                        MonitorDeviceID = Native.GetMonitorDeviceId(mi.szDevice),
                        IsPrimary = (mi.dwFlags & Native.MONITORINFOF_PRIMARY) != 0,
                        Bounds = Native.RECT2Rect(mi.rcMonitor),
                        WorkArea = Native.RECT2Rect(mi.rcWork),
                        XDpi = dpi.x,
                        YDpi = dpi.y,
                    });
                }
                return true;
            }, IntPtr.Zero);

            found = found.OrderBy(m => m.Bounds.Left).ThenBy(m => m.Bounds.Top).ToList();
            for (int i = 0; i < found.Count; i++)
            {
                found[i].MonitorIndex = i;
            }
            lock (_lock)
            {
                _monitors = found;
            }
            Logger.Instance.Info(className, "RefreshMonitors", string.Join("; ", found));
        }

        private static string MonitorSetKey(List<DisplayInfo> monitors)
        {
            return string.Join("||", monitors.Select(m => m.MonitorDeviceID).OrderBy(id => id));
        }
        #endregion

        #region Restore states
        public RestoreAction LastAction { get; private set; } = RestoreAction.NA;

        public bool IsRecentReplug => DateTime.Now - _lastReplug < RecentTimeout;

        public bool IsRecentWindowManipulation => DateTime.Now - _lastWindowManipulation < RecentTimeout;

        public void OnRecentReplug()
        {
            _lastReplug = DateTime.Now;
            LastAction = RestoreAction.Replug;
        }

        public void OnRecentRestorableWindowManipulation()
        {
            _lastWindowManipulation = DateTime.Now;
            LastAction = RestoreAction.WindowManipulation;
        }

        public void ClearRestoreStates()
        {
            _lastReplug = DateTime.MinValue;
            _lastWindowManipulation = DateTime.MinValue;
            LastAction = RestoreAction.NA;
        }
        #endregion
    }
}
