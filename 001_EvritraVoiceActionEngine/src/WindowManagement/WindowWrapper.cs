/*
 * Wraps one top-level window handle together with its owning process and exposes Win32 queries and
 * placement actions on it. The constructor resolves the owning process, its elevation and whether
 * it is alive. For windows hosted by ApplicationFrameHost (WinRT), the real app process is found
 * later by WaitForWinRTInit, which the Active* getters start while AppInitDone is NotInitialized.
 * The placement actions share OldPlacementFrac and OldMonitorIdx: RestorableResize, Minimize and
 * Maximize store the placement from before the change as work-area fractions, Restore replays that
 * placement and clears it, and Resize and ResetOldRect discard it. IsAlive is set in the
 * constructor and changes to false only through WindowClosed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;

namespace Evritra.Voice.ActionEngine.WindowManagement
{

    public class WindowWrapper
    {
        private static readonly string className = "WindowWrapper";
        public DateTime LastTimeAsForeground { get; set; }


        /// <summary>
        /// Indicates if the window is still open
        /// </summary>
        public bool IsAlive { get; private set; }

        public IntPtr WindowHandle { get; }

        public uint ProcessID { get; }

        public Process Process { get; }

        public bool IsElevated { get; }

        public bool IsWinRT { get; }

        public WrapperStatus AppInitDone { get; private set; }

        private Process m_ActiveProcess;
        private string m_ActiveProcessName;
        private int m_ActiveProcessId = -1;
        private string m_AppUserModeId;
        private string m_WindowShortName;

        public string ProcessName { get; }
        public string ProcessFileName { get; }

        /// <summary>
        /// NA_Win32 is the first member and so the default value. Elevated windows return from the
        /// constructor before AppInitDone is assigned, so they keep NA_Win32.
        /// </summary>
        public enum WrapperStatus
        {
            NA_Win32,
            NA_WinRT,
            NotInitialized,
            InitOk,
            InitFail
        }

        // only valid for real window that can be moved/hide besides average normal window. In this condition use it meet below conditions
        // others not defined yet in here can't use this var
        // 1. OldPlacementFrac not (0,0,0,0). old size/position has stored
        // 2. OldMonitorIdx not -1. old monitor index as if it is valid
        public (double, double, double, double) OldPlacementFrac { get; private set; }

        /// <summary>
        /// -1 means no monitor has been stored. Minimize and Maximize never set it, so Restore then
        /// falls back to the monitor the window is currently on. It stays at 0 when the constructor
        /// returns early for a dead process.
        /// </summary>
        public int OldMonitorIdx { get; private set; }

        /// <summary>
        /// procList lets callers pass one process snapshot when wrapping many windows. If the pid
        /// is not in that list, the process is looked up by id instead.
        /// </summary>
        public WindowWrapper(IntPtr hwnd, bool waitWinRT = false, Process[] procList = null)
        {
            // Any failure is logged and rethrown, so a wrapper is never handed out half-built.
            // Process.GetProcessById throws when the pid no longer belongs to a running process.
            try
            {
                this.WindowHandle = hwnd;
                Native.GetWindowThreadProcessId(hwnd, out uint pid);
                this.ProcessID = pid;
                // The snapshot is searched first. A pid that is missing from the snapshot, for
                // example a process started after it was taken, falls back to a direct lookup by
                // id.
                this.Process = procList == null ?
                    Process.GetProcessById((int)this.ProcessID) :
                    procList.FirstOrDefault(pr => pr.Id == this.ProcessID) ?? Process.GetProcessById((int)this.ProcessID);

                this.IsElevated = Native.IsProcessElevated(pid);
                // HasExited is not checked for elevated processes: such a window is assumed to be
                // alive.
                if (this.IsElevated)
                {
                    this.IsAlive = true; // by default
                }
                else
                {
                    this.IsAlive = this.Process.HasExited ? false : true;
                }

                //For closed aach
                if (!this.IsAlive)
                {
                    Logger.Instance.Info(className, "WindowWrapper", $"I (hWnd={hwnd}) am DEAD!!!");
                    return;
                }

                // Both names are lowercased. Elevated processes take the name from Process and get
                // no file path.
                this.ProcessName = this.IsElevated ?
                    this.Process.ProcessName.ToLower() : Native.GetProcessName(this.ProcessID).ToLower();
                this.ProcessFileName = this.IsElevated ?
                    null : Native.GetPathToApp(this.ProcessID).ToLower();

                this.OldPlacementFrac = (0, 0, 0, 0);
                this.OldMonitorIdx = -1;

                //Some process information can't query when administrator authority
                if (this.IsElevated) return;

                // ProcessName is already lowercased, so the comparison has to ignore case to match
                // "ApplicationFrameHost".
                this.IsWinRT = this.ProcessName?.Equals("ApplicationFrameHost", StringComparison.InvariantCultureIgnoreCase) ?? false;
                this.AppInitDone = this.IsWinRT ? WrapperStatus.NotInitialized : WrapperStatus.NA_Win32;
                // When waitWinRT is set, the constructor blocks: first a fixed 500 ms delay, then
                // up to WaitForWinRTInit's own limit, which defaults to 5000 ms.
                if (this.IsWinRT & waitWinRT)
                {
                    Task.Delay(500).Wait();
                    Logger.Instance.Info(className, "WindowWrapper", $"Process(hWnd={hwnd}) is WinRT, waiting for init");
                    this.WaitForWinRTInit();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Info(className, "WindowWrapper", $"Problem initializing WindowWrapper({hwnd}): {ex.Message}", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the pid of the first child window owned by another process, otherwise the window owner pid.
        /// </summary>
        /// <returns></returns>
        public uint GetRealProcessIDForApplicationFrameHostWindow()
        {
            // Starts as the owner pid, so a window with no children returns ProcessID.
            uint childWindowPid = this.ProcessID;
            // EnumChildWindows stops as soon as the callback returns false. Returning true for
            // same-process children skips them, and the first child owned by another process stops
            // the walk with its pid left in childWindowPid. If every child shares the owner's pid,
            // the last one written is ProcessID again.
            Native.EnumWindowsProc proc = (childWindowHandle, childWindowlParam) =>
            {
                Native.GetWindowThreadProcessId(childWindowHandle, out childWindowPid);
                if (childWindowPid == this.ProcessID)
                {
                    return true;
                }

                return false;
            };
            Native.EnumChildWindows(this.WindowHandle, proc, IntPtr.Zero);

            return childWindowPid;
        }

        /// <summary>
        /// Apparently getting placement/size without this also gets border size. Compensating here...
        /// </summary>
        /// <param name="curW"></param>
        /// <returns></returns>
        public Rect CompensateWindowBorders(Rect curW)
        {
            Native.RECT client;
            Native.GetClientRect(WindowHandle, out client);
            Native.RECT winRect;
            Native.GetWindowRect(WindowHandle, out winRect);
            Native.POINT dif;
            // The difference between the outer window width and the client width is the horizontal
            // frame size. Example: window rect from 100 to 1116 and client Right 1000 gives 16.
            dif.x = winRect.Right - winRect.Left - client.Right;
            dif.y = winRect.Bottom - winRect.Top - client.Bottom;
            // Above 2 px of horizontal frame, the rect is widened by 8 px on the left, on the
            // right and at the bottom; the top is left unchanged. Example: Left 100, Top 50, Right
            // 900, Bottom 650 becomes 92, 50, 908, 658.
            if (dif.x > 2)
            {
                int splitSize = 8;
                return Native.RECT2Rect(new Native.RECT
                {
                    Left = (int)(curW.Left - splitSize),
                    Top = (int)curW.Top,
                    Right = (int)(curW.Right + splitSize),
                    Bottom = (int)(curW.Bottom + splitSize)
                });
            }

            return curW;
        }

        public override string ToString()
        {
            return this.WindowShortName;
        }

        public string WindowStylesToString()
        {
            StringBuilder sb = new StringBuilder();
            // Prints each style as eight hex digits followed by the enum's flag names.
            // WindowStyleEx throws for a closed window, so this method does too.
            sb.Append("Window Style: 0x" + System.Convert.ToUInt32(this.WindowStyle).ToString("X8")
                    + " (" + this.WindowStyle + ")");

            sb.Append("\tExtended Window Style: 0x" + System.Convert.ToUInt32(this.WindowStyleEx).ToString("X8")
                    + " (" + this.WindowStyleEx + ")");

            return sb.ToString();
        }

        /// <summary>
        /// Callers may pass any closed handle; only a match with this wrapper's handle marks it
        /// dead.
        /// </summary>
        public void WindowClosed(IntPtr hWnd)
        {
            if (hWnd == this.WindowHandle)
            {
                this.IsAlive = false;
                Logger.Instance.Info(className, "WindowClosed", $"Window ({this.WindowShortName}) closed");
            }
        }

        public void RestorableResize(Rect newRect)
        {
            // Only the first manipulation stores the placement. Later calls keep the placement
            // from before any change, so Restore returns to where the window started.
            this.OldPlacementFrac = this.OldPlacementFrac.Equals((0d, 0d, 0d, 0d)) ? this.PlacementFrac : this.OldPlacementFrac;
            this.OldMonitorIdx = this.OldMonitorIdx == -1 ? this.IdxMonitor : this.OldMonitorIdx;

            this.WindowRect = newRect;
            // WindowManager is told after the move, so it can track that a restorable manipulation
            // just happened.
            WindowManager.Instance.OnRecentRestorableWindowManipulation();
        }

        public bool Restore()
        {
            // there is some stored info only valid after "Maximize/Minimize" action has caused
            if (!this.OldPlacementFrac.Equals((0, 0, 0, 0)))
            {
                // A stored index that no longer exists in the monitor list, for example after a
                // display was removed, falls back to the window's current monitor.
                int validIdx = this.OldMonitorIdx >= 0 && WindowManager.Instance.GetMonitorList().Count > this.OldMonitorIdx ? this.OldMonitorIdx : this.IdxMonitor;
                DisplayInfo wrapperMonitor = WindowManager.Instance.GetMonitorList()[validIdx];

                // Turns the fractions back into pixels against this monitor's work area. Example:
                // Left 0, work-area width 1920 and fraction 0.25 give x 480, and width fraction
                // 0.5 gives 960.
                double Pleft = wrapperMonitor.Left + this.OldPlacementFrac.Item1 * (wrapperMonitor.WorkArea.Right - wrapperMonitor.WorkArea.Left);
                double PTop = wrapperMonitor.Top + this.OldPlacementFrac.Item2 * (wrapperMonitor.WorkArea.Bottom - wrapperMonitor.WorkArea.Top);
                double PWidth = this.OldPlacementFrac.Item3 * (wrapperMonitor.WorkArea.Right - wrapperMonitor.WorkArea.Left);
                double PHeight = this.OldPlacementFrac.Item4 * (wrapperMonitor.WorkArea.Bottom - wrapperMonitor.WorkArea.Top);

                this.WindowRect = new Rect((int)Pleft, (int)PTop, (int)PWidth, (int)PHeight);
                // Both stored values are cleared, so a second Restore returns false until
                // something stores a placement again.
                this.OldPlacementFrac = (0, 0, 0, 0);
                this.OldMonitorIdx = -1;
                return true;
            }
            return false;
        }

        public void Resize(Rect newRect)
        {
            this.WindowRect = newRect;
            // A plain resize is not undoable, so any stored placement is dropped unless the window
            // is minimized or maximized.
            this.ResetOldRect();
        }

        // this method must be called when setting any WindowPlacementState OR resizing which is no need for restore
        public void ResetOldRect()
        {
            //update main window PlacementFrac after user resize through action besides these "ShowState" action
            if (ShowState != Native.WindowPlacementState.ShowMinNoActive
                && ShowState != Native.WindowPlacementState.ShowMinimized
                && ShowState != Native.WindowPlacementState.Maximize
                && ShowState != Native.WindowPlacementState.Maximize)
            {
                this.OldPlacementFrac = (0, 0, 0, 0);
            }
        }

        // Execute minimize action on the window and record latest Original PlacementFrac
        public void Minimize()
        {
            // The placement is captured before the state change. Once the window is minimized,
            // PlacementFrac would read the minimized window's placement.
            this.OldPlacementFrac = this.OldPlacementFrac.Equals((0d, 0d, 0d, 0d)) ? this.PlacementFrac : this.OldPlacementFrac;
            this.ShowState = Native.WindowPlacementState.Minimize;
        }

        // Execute maximize action on the window and record latest Original PlacementFrac
        public void Maximize()
        {
            this.OldPlacementFrac = this.OldPlacementFrac.Equals((0d, 0d, 0d, 0d)) ? this.PlacementFrac : this.OldPlacementFrac;
            this.ShowState = Native.WindowPlacementState.Maximize;
        }

        /// <summary>
        /// does not automatically restore old Pos & Size, like Restore() function
        /// </summary>
        public void ShowStateRestoreWrapper()
        {
            // Sends the Restore show command only. OldPlacementFrac and OldMonitorIdx are neither
            // used nor cleared.
            this.ShowState = Native.WindowPlacementState.Restore;
        }

        #region Properties
        public string WindowShortName
        {
            get
            {
                // The name built on each live read is cached in m_WindowShortName. After the
                // window closes, the last cached name is returned behind a "Closed Window | "
                // prefix; that name is null if it was never read while alive.
                if (this.IsAlive)
                {
                    if (this.IsWinRT == false)
                    {
                        this.m_WindowShortName = string.Format("{{Handle={0}, Win32-app {1}({2})}}", this.WindowHandle, this.ProcessName, this.ProcessID);
                    }
                    else
                    {
                        switch (this.AppInitDone)
                        {
                            case WrapperStatus.NotInitialized:
                                this.m_WindowShortName = $"{{Handle={this.WindowHandle}}}, uninitialized WinRT-app WindowWrapper";
                                break;
                            case WrapperStatus.InitFail:
                                this.m_WindowShortName = $"{{Handle={this.WindowHandle}}}, WinRT-app WindowWrapper failed to initialize";
                                break;
                            case WrapperStatus.NA_WinRT:
                                this.m_WindowShortName = $"{{Handle={this.WindowHandle}}}, WinRT-app WindowWrapper cannot initialize, maybe minimized?";
                                break;
                            case WrapperStatus.InitOk:
                                // ActiveProcessName and ActiveProcessID are read only in the
                                // InitOk case, so this getter does not itself start a WinRT wait.
                                this.m_WindowShortName = $"{{Handle={this.WindowHandle}, WinRT-app {this.ActiveProcessName}({this.ActiveProcessID})}}";
                                break;
                            default:
                                this.m_WindowShortName = $"{{Handle={this.WindowHandle}}}, AppInitDone={this.AppInitDone}";
                                break;
                        }
                    }

                    return this.m_WindowShortName;
                }
                else
                {
                    return "Closed Window | " + this.m_WindowShortName;
                }
            }
        }

        public string WindowClassName
        {
            get
            {
                // A closed window is only logged here; the class name is still queried.
                if (!this.IsAlive)
                {
                    Logger.Instance.Error(className, "WindowClassName", "WindowWrapper: WindowClassName requested for closed window " + this.WindowShortName);
                }
                try
                {
                    return Native.GetWindowClassName(this.WindowHandle)?.ToLower();
                }
                catch (Exception e)
                {
                    throw new WindowWrapperException("Error at WindowWrapper.WindowClassName: " + e.Message, e);
                }
            }
        }

        public string WindowText
        {
            get
            {
                if (!this.IsAlive)
                {
                    throw new InvalidOperationException("WindowWrapper: WindowText requested for closed window " + this.WindowShortName);
                }
                try
                {
                    return Native.GetWindowText(this.WindowHandle);
                }
                catch (Exception e)
                {
                    // The original exception is not attached as the inner exception; only its
                    // message is kept.
                    throw new WindowWrapperException("Error at WindowWrapper.WindowText: " + e.Message);
                }
            }
        }

        public string MainWindowTitle
        {
            get
            {
                if (!this.IsAlive)
                {
                    throw new InvalidOperationException("WindowWrapper: MainWindowTitle requested for closed window " + this.WindowShortName);
                }

                try
                {
                    return this.Process.MainWindowTitle;
                }
                catch (Exception ex)
                {
                    // A failed title lookup is logged and returns an empty string instead of
                    // throwing.
                    Logger.Instance.Error(className, "MainWindowTitle", $"Error in getter for MainWindowTitle: {ex.Message}. Returning empty.");
                    return string.Empty;
                }

            }
        }

        public Native.WindowStyle WindowStyle
        {
            get
            {
                // For a closed window, the style is queried for a zero handle instead of this
                // window's handle.
                if (!this.IsAlive)
                {
                    Logger.Instance.Error(className, "WindowStyle", "WindowWrapper: WindowStyle requested for closed window " + this.WindowShortName);
                    return Native.GetWindowStyle(IntPtr.Zero);
                }

                try
                {
                    return Native.GetWindowStyle(this.WindowHandle); // Returns enum with 0 as default (ok)
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(className, "WindowStyle", "Error at WindowWrapper.WindowStyle: " + e.Message);
                }

                return Native.GetWindowStyle(IntPtr.Zero);
            }
        }

        /// <summary>
        /// A popup that has no minimize box.
        /// </summary>
        public bool Is_Popup => (this.WindowStyle.HasFlag(Native.WindowStyle.WS_POPUP) && !(this.WindowStyle.HasFlag(Native.WindowStyle.WS_MINIMIZEBOX)));

        /// <summary>
        /// True whenever the minimize box style is set.
        /// </summary>
        public bool Is_GROUPwin => this.WindowStyle.HasFlag(Native.WindowStyle.WS_MINIMIZEBOX); // must be OVERLAPPERWindow style

        public Native.WindowStyleEx WindowStyleEx
        {
            get
            {
                if (!this.IsAlive)
                {
                    // Unlike WindowStyle, this getter throws for a closed window.
                    throw new InvalidOperationException("WindowWrapper: WindowStyleEx requested for closed window " + this.WindowShortName);
                }

                try
                {
                    return Native.GetExtendedWindowStyle(this.WindowHandle);
                }
                catch (Exception e)
                {
                    throw new WindowWrapperException("Error at WindowWrapper.WindowStyleEx: " + e.Message);
                }
            }
        }

        public Rect WindowRect
        {
            get
            {
                // A closed window and a failed lookup both return an empty Rect, so callers cannot
                // tell them apart from the value.
                if (!this.IsAlive)
                {
                    return new Rect();
                }

                Rect wr;
                try
                {
                    wr = Native.GetTargetWindowRect(this.WindowHandle);
                }
                catch (Exception)
                {
                    wr = new Rect();
                }

                return wr;
            }

            private set
            {
                try
                {
                    Native.RECT nativeRect;
                    // Convert.ToInt32 rounds the doubles to the nearest integer, with halves going
                    // to the even number. Any exception from placing the window is swallowed.
                    nativeRect.Left = Convert.ToInt32(value.Left);
                    nativeRect.Right = Convert.ToInt32(value.Right);
                    nativeRect.Top = Convert.ToInt32(value.Top);
                    nativeRect.Bottom = Convert.ToInt32(value.Bottom);
                    Native.SetWindowPlacement(this.WindowHandle, nativeRect);
                }
                catch (Exception)
                {
                }
            }
        }

        public (double, double, double, double) PlacementFrac
        {
            get
            {
                if (!this.IsAlive)
                {
                    return (0, 0, 0, 0);
                }

                Rect finalRect;
                // A minimized window's on-screen rect does not show its size, so the rect comes
                // from GetWindowPlacement instead.
                if (this.ShowState == Native.WindowPlacementState.Minimize || this.ShowState == Native.WindowPlacementState.ShowMinimized)
                {
                    Native.RECT stateRect;
                    Native.WindowPlacementFlags nowFlags;
                    Native.WindowPlacementState nowState;
                    Native.GetWindowPlacement(this.WindowHandle, out stateRect, out nowState, out nowFlags);
                    // A window that will be maximized again when restored is reported as covering
                    // the whole work area: (0, 0, 1, 1).
                    if ((nowFlags & Native.WindowPlacementFlags.WPF_RESTORETOMAXIMIZED) == Native.WindowPlacementFlags.WPF_RESTORETOMAXIMIZED)
                    {
                        return (0, 0, 1, 1);
                    }

                    finalRect = Native.RECT2Rect(stateRect);
                }
                else
                {
                    finalRect = this.WindowRect;
                }

                var monitorList = WindowManager.Instance.GetMonitorList();
                DisplayInfo wrapperMonitor = monitorList[this.IdxMonitor];

                // Stores the position and size as fractions of the monitor's work area, so they
                // can be applied to a different resolution later. Example: work area 0..1920 by
                // 0..1040 with a rect at 480, 260 sized 960x520 gives (0.25, 0.25, 0.5, 0.5).
                double FracOne = (finalRect.Left - wrapperMonitor.WorkArea.Left) / (wrapperMonitor.WorkArea.Right - wrapperMonitor.WorkArea.Left);
                double FracTwo = (finalRect.Top - wrapperMonitor.WorkArea.Top) / (wrapperMonitor.WorkArea.Bottom - wrapperMonitor.WorkArea.Top);
                double FracThree = finalRect.Width / (wrapperMonitor.WorkArea.Right - wrapperMonitor.WorkArea.Left);
                double FracFour = finalRect.Height / (wrapperMonitor.WorkArea.Bottom - wrapperMonitor.WorkArea.Top);

                return (FracOne, FracTwo, FracThree, FracFour);
            }
        }

        public Native.WindowPlacementState ShowState
        {
            get
            {
                Native.WindowPlacementState showState;
                Native.RECT Rect;
                Native.WindowPlacementFlags Flags;

                // Reads the state live on every access; nothing is cached.
                Native.GetWindowPlacement(this.WindowHandle, out Rect, out showState, out Flags);

                return showState;
            }

            private set
            {
                // The enum value is passed directly as the ShowWindow command.
                Native.ShowWindow(this.WindowHandle, (int)value);
            }
        }

        public int IdxMonitor
        {
            get
            {
                IntPtr hMonitor = IntPtr.Zero;
                try
                {
                    // An application can use this function to retrieve a monitor's handle to help
                    // position the application's windows.
                    // The "nearest" monitor is the monitor that overlaps the largest area of the rectangle.
                    const int MONITOR_DEFAULTTONEAREST = 0x00000002;
                    hMonitor = Native.MonitorFromWindow(this.WindowHandle, MONITOR_DEFAULTTONEAREST);
                    if (hMonitor == IntPtr.Zero)
                    {
                        Logger.Instance.Error(className, "IdxMonitor", $"Unable to determine Monitor from Window. What to do?");
                    }
                }
                catch (Exception e)
                {
                    throw new WindowWrapperException("Error at WindowWrapper.IdxMonitor: " + e.Message);
                }

                // Looks up the handle in WindowManager's monitor list. A handle that is not found
                // gives 0 from FirstOrDefault, and a null manager or list gives 0 from
                // GetValueOrDefault, so this getter falls back to index 0.
                var monitors = WindowManager.Instance?.GetMonitorList()?
                    .Where(mon => mon.MonitorHandle == hMonitor)?
                    .Select(mon => mon.MonitorIndex)
                    .FirstOrDefault();
                return monitors.GetValueOrDefault();
            }
        }

        public int ActiveProcessID
        {
            get
            {
                // Non-WinRT windows return -1 without touching any state. The else-if means a
                // closed WinRT window never starts initialization here.
                if (this.IsWinRT)
                {
                    if (!this.IsAlive)
                    {
                        Logger.Instance.Info(className, "ActiveProcessID", "WindowWrapper: ActiveProcessID requested for closed window " + this.WindowShortName);
                    }
                    else if (this.AppInitDone == WrapperStatus.NotInitialized)
                    {
                        this.WaitForWinRTInit();
                    }
                    // Stays at -1 until WaitForWinRTInit has run.
                    return this.m_ActiveProcessId;
                }
                return -1;
            }
        }

        public Process ActiveProcess
        {
            get
            {
                if (this.IsWinRT)
                {
                    if (!this.IsAlive)
                    {
                        Logger.Instance.Info(className, "ActiveProcess", "WindowWrapper: ActiveProcess requested for closed window " + this.WindowShortName);
                    }
                    else if (this.AppInitDone == WrapperStatus.NotInitialized)
                    {
                        this.WaitForWinRTInit();
                    }
                    return this.m_ActiveProcess;
                }
                return null;
            }
        }

        public string ActiveProcessName
        {
            get
            {
                if (this.IsWinRT)
                {
                    if (!this.IsAlive)
                    {
                        Logger.Instance.Info(className, "ActiveProcessName", "WindowWrapper: ActiveProcessName requested for closed window " + this.WindowShortName);
                    }
                    // Unlike ActiveProcessID, this is a separate if. A closed window that is still
                    // NotInitialized therefore calls WaitForWinRTInit, which marks it InitFail.
                    if (this.AppInitDone == WrapperStatus.NotInitialized)
                    {
                        this.WaitForWinRTInit();
                    }
                    return this.m_ActiveProcessName;
                }

                return null;
            }
        }

        public string AppUserModeId
        {
            get
            {
                if (this.IsWinRT)
                {
                    if (!this.IsAlive)
                    {
                        Logger.Instance.Info(className, "AppUserModeId", "WindowWrapper: ActiveProcessPkgName requested for closed window " + this.WindowShortName);
                    }
                    if (this.AppInitDone == WrapperStatus.NotInitialized)
                    {
                        this.WaitForWinRTInit();
                    }
                    return this.m_AppUserModeId;
                }
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Waits maximum <paramref name="waitMS"/> for init of underlying window and sets AppInitDone accordingly... Seems to be safe to call multiple times even while initializing.
        /// </summary>
        /// <param name="waitMS">Wait maximum this amount in ms</param>
        public void WaitForWinRTInit(int waitMS = 5000)
        {
            var threadId = Thread.CurrentThread.ManagedThreadId;
            var fromStr = $"WindowWrapper.WaitForWinRTInit (threadId={threadId}) for {{Handle={this.WindowHandle}, ProcName={this.ProcessName}}}";
            // The checks run in order and each one sets a final status and returns: non-WinRT
            // gives NA_Win32, closed gives InitFail, an earlier result leaves the status
            // unchanged, and minimized or cloaked gives NA_WinRT.
            if (!this.IsWinRT)
            {
                Logger.Instance.Info(className, "WaitForWinRTInit", fromStr + ": Nothing to be done for non-WinRT app");
                this.AppInitDone = WrapperStatus.NA_Win32;
                return;
            }
            if (!this.IsAlive)
            {
                Logger.Instance.Info(className, "WaitForWinRTInit", fromStr + ": Nothing to be done for closed window");
                this.AppInitDone = WrapperStatus.InitFail;
                return;
            }
            if (this.AppInitDone != WrapperStatus.NotInitialized)
            {
                Logger.Instance.Info(className, "WaitForWinRTInit", fromStr + ": Nothing to be done for WinRT app already failed WrapperInit, AppInitDone=" + this.AppInitDone);
                return;
            }

            //If it is a minimized WinRT process
            if (this.WindowStyle.HasFlag(Native.WindowStyle.WS_ICONIC))
            {
                Logger.Instance.Info(className, "WaitForWinRTInit", fromStr + ": Minimized WinRT app with WindowText=" + this.WindowText + ", nothing to be done");
                this.AppInitDone = WrapperStatus.NA_WinRT;
                return;
            }

            // Cloaked windows cannot be initialized
            uint cloak;
            // DWMWA_CLOAKED is nonzero when the window is cloaked.
            Native.DwmGetWindowAttribute(WindowHandle, Native.DwmWindowAttribute.DWMWA_CLOAKED, out cloak, sizeof(uint));
            if (cloak != 0)
            {
                this.AppInitDone = WrapperStatus.NA_WinRT;
                return;
            }

            m_ActiveProcessId = (int)this.GetRealProcessIDForApplicationFrameHostWindow();
            m_ActiveProcess = Process.GetProcessById(m_ActiveProcessId);
            m_ActiveProcessName = m_ActiveProcess.ProcessName;
            int iter = 0;
            var timer = System.Diagnostics.Stopwatch.StartNew();
            // Polls without sleeping: it asks for the first child pid again and again until the
            // child's process name is no longer ApplicationFrameHost or waitMS has passed.
            while (m_ActiveProcessName.Equals("ApplicationFrameHost", StringComparison.InvariantCultureIgnoreCase) &&
                    timer.ElapsedMilliseconds <= waitMS)
            {
                m_ActiveProcessId = (int)this.GetRealProcessIDForApplicationFrameHostWindow();
                m_ActiveProcess = Process.GetProcessById(m_ActiveProcessId);
                m_ActiveProcessName = m_ActiveProcess.ProcessName;
                iter++;
            }
            timer.Stop();

            // If the name still reads ApplicationFrameHost after the wait, the result is InitFail.
            this.AppInitDone = m_ActiveProcessName.Equals("ApplicationFrameHost", StringComparison.InvariantCultureIgnoreCase) ? WrapperStatus.InitFail : WrapperStatus.InitOk;
            if (this.AppInitDone == WrapperStatus.InitOk)
            {
                // AppInitDone is already InitOk here, so the ActiveProcess getter returns
                // m_ActiveProcess without calling this method again.
                m_AppUserModeId = Native.GetAppUserModeId(this.ActiveProcess);
            }

            Logger.Instance.Info(className, "WaitForWinRTInit", $"{fromStr} finished after {timer.ElapsedMilliseconds / 1000.0} seconds ({iter} iterations), AppInitDone={this.AppInitDone}");
        }
    }

    /// <summary>
    /// Wraps failures from Native calls made by WindowWrapper getters.
    /// </summary>
    public class WindowWrapperException : Exception
    {
        public WindowWrapperException()
        {
        }

        public WindowWrapperException(string message) : base(message)
        {
        }

        public WindowWrapperException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
