/*
 * Data model for saved window layouts, serialized with Json.NET. A Layout holds AppConfigs, and
 * each AppConfig holds the WindowConfigs of one application. A WindowConfig stores its position as
 * fractions of a monitor's work area together with the monitor index. GetRealRect turns these back
 * into pixels on the current work area. An AppConfig is built either from live windows through
 * WindowWrapper (full mode) or from one saved placement (concise mode). AppCataloger can replace
 * the launch string with a known app's launch parameters. LayoutReplug pairs live window handles
 * with configs and monitor data.
 */
using static Evritra.Voice.ActionEngine.Native;
using Evritra.Voice.Common;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace Evritra.Voice.ActionEngine.WindowManagement
{
    /// <summary>
    /// 表示单一窗口的启动配置，两部分: (1) 在启动器上的快捷方式，接受快捷方式启动状态 IsMax/Frac等，或拷贝进(2.1)
    /// 另一部分(2)是归属于应用组的窗口，分两种: popup窗口(2.1)和group窗口(2.2).
    /// 注意，我们定义的配置对话框和popup窗口，是做了特别的区分的：前者最大化或者全屏时，始终铺满整个桌面（虽然json
    /// 记录的rect可能不是铺满的，因为对话框通常不是带最大化或全屏功能的窗口），而后者进入和退出全屏时跟从应用窗口循环切换
    /// 到该屏幕上的大小。配置对话框通过WinClass排除，Popup窗口通过窗口风格判定，Popup窗口为带WS_POPUP风格而不带WS_MINIMIZEBOX
    /// 的窗口，而Group窗口为带WS_MINIMIZEBOX的窗口
    /// </summary>
    public class WindowConfig
    {
        /// <summary>
        /// 简要配置信息
        /// </summary>
        [JsonProperty]
        public bool Concise { get; internal set; } = false;
        /// <summary>
        /// 指示ExecStr是WinRT的AppUserModelId，而不是win32进程路径.
        /// </summary>
        [JsonProperty]
        public bool IsWinRT { get; internal set; } = false;
        /// <summary>
        /// 启动进程名: C:\Program Files\JetBrains\PyCharm 2020.1.1\bin\pycharm64.exe
        /// </summary>
        [JsonProperty]
        public string ProcessName { get; internal set; }
        /// <summary>
        /// 启动命令串，这是调度器从该字符串执行窗口启动器: win32模式下是进程名，如"C:\Program Files\JetBrains\PyCharm 2020.1.1\bin\pycharm64.exe";
        /// WinRT模式下是AppUserModelId
        /// </summary>
        [JsonProperty]
        public string ExecStr { get; internal set; }

        /// <summary>
        /// WC_OptInfo
        /// </summary>
        [JsonProperty]
        public WC_OptInfo OptInfo { get; internal set; } = null;
        /// <summary>
        /// 窗口的监视器属性
        /// WC_MonitorInfo
        /// </summary>
        [JsonProperty]
        public WC_MonitorInfo MonitorInfo { get; internal set; } = null;

        /// <summary>
        /// Fills OptInfo with null texts and plain overlapped styles, so non-concise ToString and
        /// the style filters in AppConfig can read it without a null check.
        /// </summary>
        public WindowConfig(bool isConcise, string processName, string execStr, bool isWinRT, WC_MonitorInfo monitorInfo )
        {
            Concise = isConcise;
            ProcessName = processName;
            ExecStr = execStr;
            IsWinRT = isWinRT;

            MonitorInfo = monitorInfo;

            OptInfo = new WC_OptInfo()
            {
                WindowText = null,
                WindowClassName = null,
                MainWindowTitle = null,
                WindowStyle = Native.WindowStyle.WS_OVERLAPPED,
                WindowStyleEx = Native.WindowStyleEx.WS_EX_LEFT,
            };
        }

        /// <summary>
        /// Used by Json.NET, which matches parameters to the serialized properties. OptInfo is
        /// stored as given and may be null.
        /// </summary>
        [JsonConstructor]
        public WindowConfig(bool isConcise, string processName, string execStr, bool isWinRT, WC_MonitorInfo monitorInfo, WC_OptInfo optInfo)
        {
            Concise = isConcise;
            ProcessName = processName;
            ExecStr = execStr;
            IsWinRT = isWinRT;

            MonitorInfo = monitorInfo;
            OptInfo = optInfo;
        }

        /// <summary>
        /// Needs MonitorInfo to be non-null in both branches; the non-concise branch also needs
        /// OptInfo.
        /// </summary>
        public override string ToString()
        {
            string strWinRT = IsWinRT ? "WinRT AppUserModelId = " + ExecStr : "ProcessFileName = " + ExecStr;
            if (Concise)
            {
                return string.Format("Concise WindowConfig: ProcessName={0}, {1}, IsMaximized={2}, PlacementFrac=({3})",
                    ProcessName, strWinRT, MonitorInfo.IsMaximized, MonitorInfo.PlacementFrac.ToString()
                    );
            }
            else
            {
                return string.Format("WindowConfig: ProcessName={0}, {1}, WindowText={2}, WindowClassName={3}, MainWindowTitle={4}, " +
                        "PlacementFrac=({5}), WindowStyle=({6}), WindowStyleEx=({7})",
                        ProcessName, strWinRT, OptInfo.WindowText, OptInfo.WindowClassName, OptInfo.MainWindowTitle,
                        MonitorInfo.PlacementFrac.ToString(), OptInfo.WindowStyle, OptInfo.WindowStyleEx
                    );
            }
        }

        /// <summary>
        /// 返回窗口在其监视器工作区上使用的矩形区域.
        /// </summary>
        /// <returns></returns>
        public Rect GetRealRect()
        {
            // Placement is recomputed from the monitor's current work area, so the stored
            // fractions follow changes in resolution or taskbar size.
            DisplayInfo targetDI = WindowManager.Instance.GetMonitorInfo(this.MonitorInfo.IdxMonitor, true);
            return CalcRect(targetDI);
        }

        /// <summary>
        /// 按目标监视器的工作区和PlacementFrac计算窗口矩形
        /// </summary>
        /// <param name="targetDI"></param>
        /// <returns></returns>
        private Rect CalcRect(DisplayInfo targetDI )
        {

            // Each edge is the work-area origin plus a fraction of its size. Example: work area
            // 0..1920 by 0..1040 and fractions (0.25, 0.5, 0.5, 0.25) give left 480, top 520,
            // width 960 and height 260.
            double left_f = targetDI.WorkArea.Left + this.MonitorInfo.PlacementFrac.Item1 * (targetDI.WorkArea.Right- targetDI.WorkArea.Left);
            double top_f = targetDI.WorkArea.Top + this.MonitorInfo.PlacementFrac.Item2 * (targetDI.WorkArea.Bottom - targetDI.WorkArea.Top);
            // Both ratios are fixed at 1, so no DPI scaling is applied.
            double dpiRatio = 1; //似乎是要做vDPI和hDPI修正，但是目前并不发现能做正确的修正
            double dpiRatioV = 1;
            double width_f = this.MonitorInfo.PlacementFrac.Item3 * (targetDI.WorkArea.Right - targetDI.WorkArea.Left) * dpiRatio;
            double height_f = this.MonitorInfo.PlacementFrac.Item4 * (targetDI.WorkArea.Bottom - targetDI.WorkArea.Top) * dpiRatioV;

            // The int casts drop any fractional part before the Rect is built.
            Rect rect = new Rect((int)left_f, (int)top_f, (int)width_f, (int)height_f);

            return rect;
        }
    }

    /// <summary>
    /// One application's entry in a layout: its launch parameters and the windows saved for it.
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// 窗口列表，当IsConcise == true时一般只含一个窗口配置
        /// </summary>
        [JsonProperty]
        public List<WindowConfig> WinConfigs { get; protected set; }
        /// <summary>
        /// 是快捷启动-或不是序列
        /// </summary>
        [JsonProperty]
        public bool IsConcise { get; protected set; }

        /// <summary>
        /// 进程名
        /// </summary>
        [JsonProperty]
        public string ProcessName { get; protected set; }
        /// <summary>
        /// 应用的启动方式，包含AppType(WinRT/Win32)与ExecStr
        /// </summary>
        [JsonProperty]
        public AppLaunchParams LaunchParams { get; protected set; }

        /// <summary>
        /// 是不是WinRT应用
        /// </summary>
        [JsonIgnore]
        public bool IsWinRT { get => LaunchParams.AppType.Equals("WinRT"); }
        /// <summary>
        /// Example: ProcessName "app" and ExecStr "C:\a.exe" give "App app (C:\a.exe)"; a WinRT app
        /// gives "App app ((WinRT: id))".
        /// </summary>
        [JsonIgnore]
        public string AppConfigTitle => "App " + ProcessName + " (" + (IsWinRT ? "(WinRT: " + LaunchParams.ExecStr + ")" : this.LaunchParams.ExecStr) + ")";

        /// <summary>
        /// Null in concise mode. Needs OptInfo on every config. A window with both WS_POPUP and
        /// WS_MINIMIZEBOX appears only in Groups, and a window with neither style appears in
        /// neither list.
        /// </summary>
        [JsonIgnore]
        public List<WindowConfig> Popups
        {
            get
            {
                if (this.IsConcise)
                    return null;
                return this.WinConfigs.Where(item => item.OptInfo.WindowStyle.HasFlag(Native.WindowStyle.WS_POPUP) && // 有个奇怪的说明，WFI Windows File Explorer的有些窗口下拉菜单带WS_POPUP和WS_MINIMIZEBOX两个风格
                !item.OptInfo.WindowStyle.HasFlag(Native.WindowStyle.WS_MINIMIZEBOX)).ToList();
            }
        }
        [JsonIgnore]
        public List<WindowConfig> Groups
        {
            get
            {
                if (this.IsConcise)
                    return null;
                return this.WinConfigs.Where(item => item.OptInfo.WindowStyle.HasFlag(Native.WindowStyle.WS_MINIMIZEBOX)).ToList();
            }
        }

        /// <summary>
        /// LaunchParams must be set before AddWindow, which reads LaunchParams.ExecStr and IsWinRT.
        /// </summary>
        public AppConfig(WindowWrapper w)
        {
            IsConcise = false;
            WinConfigs = new List<WindowConfig>();

            ProcessName = w.ProcessName;
            // WinRT apps are identified by AppUserModelId and Win32 apps by executable path; this
            // same string is the catalog lookup key.
            string canonicalExecStr = w.IsWinRT ? w.AppUserModeId : w.ProcessFileName;

            if (AppCataloger.Instance.GetAppNamefromExecStr(canonicalExecStr, out string retAppName))
            {
                LaunchParams = AppCataloger.Instance.GetAppInfo(retAppName);
            }
            else
            {
                // Writes the exact "WinRT" string that IsWinRT tests for.
                string strWinRT = w.IsWinRT ? "WinRT" : "Win32";
                LaunchParams = new AppLaunchParams(null, strWinRT, canonicalExecStr, null, null, null);
            }
            AddWindow(w);
        }

        /// <summary>
        /// Builds a concise config with exactly one window. monitorInfo.Item1 is the monitor index
        /// and Item2 the monitor count; DPI is stored as 0.
        /// </summary>
        public AppConfig(string appType, string processName, string execStr, Tuple<int, int> monitorInfo, ValueTuple<double, double, double, double> fracRect, bool isMaximized)
        {
            IsConcise = true;
            WinConfigs = new List<WindowConfig>();

            ProcessName = processName;

            //Update execStr by AppNames
            if (AppCataloger.Instance.GetAppNamefromExecStr(execStr, out string retAppName))
            {
                LaunchParams = AppCataloger.Instance.GetAppInfo(retAppName);
            }
            else
            {
                LaunchParams = new AppLaunchParams(null, appType, execStr, null, null, null);
            }

            // Passes the ExecStr from LaunchParams, which may be the catalog's string rather than
            // the execStr argument.
            WindowConfig win = new WindowConfig(IsConcise, ProcessName, this.LaunchParams.ExecStr, this.IsWinRT,
                                                new WC_MonitorInfo() { IsMaximized = isMaximized, PlacementFrac = fracRect, IdxMonitor = monitorInfo.Item1, NumMonitors = monitorInfo.Item2, XDpi = 0, YDpi=0 }
                                                );

            WinConfigs.Add(win);
        }

        /// <summary>
        /// Used by Json.NET; stores the values as given, with no catalog lookup.
        /// </summary>
        [JsonConstructor]
        public AppConfig(List<WindowConfig> wConfigs, bool isConcise, string processName, AppLaunchParams launchParams)
        {
            WinConfigs = wConfigs;
            IsConcise = isConcise;
            ProcessName = processName;
            LaunchParams = launchParams;
        }

        /// <summary>
        /// Captures one live window: placement fractions, the maximized state and the window's
        /// style and text. w.IdxMonitor must be a valid index into the current monitor list, which
        /// is read three times here. The new config is always non-concise.
        /// </summary>
        public void AddWindow(WindowWrapper w)
        {
            WindowConfig win = new WindowConfig(false, this.ProcessName, this.LaunchParams.ExecStr, this.IsWinRT,
                new WC_MonitorInfo() { IsMaximized = w.ShowState == Native.WindowPlacementState.Maximize, PlacementFrac = w.PlacementFrac, 
                    IdxMonitor = w.IdxMonitor, NumMonitors = WindowManager.Instance.GetMonitorList().Count,
                    XDpi = WindowManager.Instance.GetMonitorList()[w.IdxMonitor].XDpi,
                    YDpi = WindowManager.Instance.GetMonitorList()[w.IdxMonitor].YDpi},
                new WC_OptInfo() { WindowText = w.WindowText, WindowClassName = w.WindowClassName, MainWindowTitle = w.MainWindowTitle, WindowStyle = w.WindowStyle , WindowStyleEx = w.WindowStyleEx }
                );

            WinConfigs.Add(win);
        }

        /// <summary>
        /// Produces the title line, then one indented line per window.
        /// </summary>
        public override string ToString()
        {
            string strOutput = string.Format("{0} with {1} windows: ", this.AppConfigTitle, this.WinConfigs.Count);

            foreach (WindowConfig item in this.WinConfigs)
            {
                strOutput = strOutput + "\n    " + item.ToString();
            }

            return strOutput;
        }
    }

    /// <summary>
    /// Normally, the layout will be changed due to:
    /// (1) changing the resolution, like: resolutions of monitors are different, expand/fullscreen mode... 
    /// (2) changing the scale of monitor
    /// (3) changing the monitors, like: remove monitor or connect monitor
    /// (4) sync the simulator layout <-> actual layout
    /// </summary>
    public class LayoutReplug
    {
        /// <summary>
        /// Actual Windows
        /// </summary>
        [JsonProperty]
        public List<KeyValuePair<IntPtr, WindowConfig>> HWndWCList { get; set; }

        /// <summary>
        /// Actual Monitors
        /// </summary>
        [JsonProperty]
        public List<DisplayInfo> DisplayInfos { get; set; }

        /// <summary>
        /// Stores the given lists as they are, without copying them.
        /// </summary>
        public LayoutReplug(List<KeyValuePair<IntPtr, WindowConfig>> hWndWCList, List<DisplayInfo> displayInfos)
        {
            HWndWCList = hWndWCList;
            DisplayInfos = displayInfos;
        }

        /// <summary>
        /// For initialize a default object
        /// </summary>
        public LayoutReplug()
        {
            // Starts with empty lists so callers can add to them without a null check.
            HWndWCList = new List<KeyValuePair<IntPtr, WindowConfig>>();
            DisplayInfos = new List<DisplayInfo>();
        }

    }


    /// <summary>
    /// 整个布局
    /// </summary>
    public class Layout
    {
        /// <summary>
        /// 应用
        /// WC_AppConfigs
        /// </summary>
        [JsonProperty]
        public List<AppConfig> AppConfigs { get; protected set; }
        /// <summary>
        /// 布局名称
        /// </summary>
        [JsonProperty]
        public string LayoutName { get; protected set; }
        /// <summary>
        /// 监视器的总数
        /// </summary>
        [JsonProperty]
        public int NumMonitors { get; protected set; }

        /// <summary>
        /// Stores the list reference as given; numMonitors is recorded and not checked against the
        /// configs.
        /// </summary>
        public Layout(string name, List<AppConfig> lAppconfig, int numMonitors)
        {
            this.LayoutName = name;
            this.AppConfigs = lAppconfig;
            this.NumMonitors = numMonitors;
        }

        /// <summary>
        /// Prints one summary line per app, giving only its title and window count.
        /// </summary>
        public override string ToString()
        {
            string strOutput = string.Format("Layout {0} has {1} apps:", this.LayoutName, this.AppConfigs.Count);
            foreach(var item in this.AppConfigs)
            {
                strOutput = strOutput + "\r\n    " + string.Format("{0}: {1} windows", item.AppConfigTitle, item.WinConfigs.Count);
            }
            return strOutput;
        }
    }
}
