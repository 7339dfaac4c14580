/*
 * Keeps a dictionary of named window layouts saved to a JSON file and opens a layout in two ways:
 * it resizes windows that are already open and match an app entry, or it launches the app and
 * claims its new windows as the window manager reports them. A launch registers a per-app
 * new-window handler and a one-shot timeout timer. These share the per-run arrays indexed by app
 * position, the matched-handle set and a pending-launch counter, and the last of them to finish
 * brings the opened windows to the front. Separately, it keeps a snapshot of every relevant
 * window's placement for the current monitor set. It stores that snapshot in an LRU cache keyed by
 * monitor IDs when the monitors change, and can re-apply it when a known set comes back.
 */
using Evritra.StandardFuzz;
using Evritra.Voice.Common;
using Evritra.Voice.Util;
using Evritra.Voice.Util.Collections;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Evritra.Voice.ActionEngine.WindowManagement
{
  public class LayoutManager
  {
    private static string className = nameof (LayoutManager);
    /// <summary>
    /// Created lazily by the Instance getter on first access; the constructor is private, so all
    /// callers share this one object.
    /// </summary>
    private static LayoutManager _Instance = (LayoutManager) null;
    /// <summary>
    /// App entries of the layout being opened; comes from GetLayout's clone, so removing WinConfigs
    /// from it during matching never touches the stored layouts.
    /// </summary>
    private List<AppConfig> CurAppConfigs;
    /// <summary>
    /// Per-app arrays indexed like CurAppConfigs: the new-window handler, its timeout timer and the
    /// windows placed for that app; entries stay null for apps served by reusing existing windows.
    /// </summary>
    private EventHandler<IntPtr>[] HandlerRefs;
    private Timer[] HandlerTimers;
    private List<WindowWrapper>[] OpenedWins;
    /// <summary>
    /// Count of launched apps still waiting for windows; DoZOrdering does nothing until it drops to
    /// zero.
    /// </summary>
    private int AppLeft;
    /// <summary>
    /// Window handles already placed during the current open, so a window raised twice, or seen by
    /// two handlers, is only placed once.
    /// </summary>
    private HashSet<IntPtr> hMatched;
    /// <summary>
    /// Per-app windows that failed the strict match, kept for one relaxed retry when that app's
    /// timer expires.
    /// </summary>
    private List<WindowWrapper>[] hIncomplete;
    /// <summary>
    /// Set only after the launch loop has visited every app, so DoZOrdering cannot run while later
    /// apps are still being started.
    /// </summary>
    private bool LayoutIterDone;
    private const int APP_HANDLER_TIMEOUT = 10000;
    private const int TIMER_DUE_TIME = 2000;
    public event EventHandler MonitorReplugChanged;

    public string Language { get; private set; }

    protected Dictionary<string, Layout> LayoutList { get; set; }

    public bool AutoRestoreLayoutOnMonitorReplug { get; set; }

    public static LayoutManager Instance
    {
      get
      {
        if (LayoutManager._Instance == null)
          LayoutManager._Instance = new LayoutManager();
        return LayoutManager._Instance;
      }
    }

    /// <summary>
    /// Saved placement snapshots keyed by GenerateMonitorSetKey, up to 100 monitor sets.
    /// </summary>
    private readonly LRUCache<string, LayoutReplug> layoutReplugData = new LRUCache<string, LayoutReplug>(100);
    /// <summary>
    /// Live snapshot for the monitors now attached, refreshed on every window event while more than
    /// one monitor is present.
    /// </summary>
    private LayoutReplug CurLayoutReplug = new LayoutReplug();

    private LayoutManager()
    {
      Logger.Instance.Info(LayoutManager.className, nameof (LayoutManager), "LayoutManager private constructor", Array.Empty<object>());
      this.Language = (string) null;
    }

    public void Initialize(string language)
    {
      // LayoutList is replaced with an empty dictionary first, so an empty or unreadable layouts
      // file still leaves a usable map.
      this.Language = language;
      this.LayoutList = new Dictionary<string, Layout>();
      if (File.Exists(Paths.WindowLayoutsFilename))
      {
        this.LoadLayouts();
        // The default layouts are added after loading, so their names overwrite any saved layouts
        // with the same names, and each AddLayout call rewrites the file.
        this.MakeDefaultLayouts();
      }
      else
      {
        Logger.Instance.Warn(LayoutManager.className, nameof (Initialize), "'" + Paths.WindowLayoutsFilename + "' not exist, make default layouts", Array.Empty<object>());
        this.MakeDefaultLayouts();
      }
      WindowManager.Instance.MonitorUpdatedEvent += new EventHandler<bool>(this.OnMonitorUpdateEvent);
      // With one monitor or none, no snapshot is taken and no window events are watched;
      // OnMonitorUpdateEvent registers them later if a second monitor appears.
      if (Enumerable.Count<DisplayInfo>((IEnumerable<DisplayInfo>) WindowManager.Instance.GetMonitorList()) <= 1)
        return;
      this.UpdateLayoutReplug();
      this.RegisterEventHandlers();
    }

    /// <summary>
    /// Every foreground, move/size, open and destroy event just re-takes the whole snapshot, so it
    /// always reflects the latest window state.
    /// </summary>
    private void RegisterEventHandlers()
    {
      WindowManager.Instance.ForegroundWindowChanged += new EventHandler<IntPtr>(this.OnWindowEvent);
      WindowManager.Instance.ForegroundWindowSizeMoveStarted += new EventHandler<IntPtr>(this.OnWindowEvent);
      WindowManager.Instance.ForegroundWindowSizeMoveEnded += new EventHandler<IntPtr>(this.OnWindowEvent);
      WindowManager.Instance.NewWindowOpened += new EventHandler<IntPtr>(this.OnWindowEvent);
      WindowManager.Instance.WindowDestroyed += new EventHandler<WindowWrapper>(this.OnWindowEvent);
    }

    /// <summary>
    /// Removal works because a new delegate with the same target and method compares equal to the
    /// one added in RegisterEventHandlers.
    /// </summary>
    private void UnregisterEventHandlers()
    {
      WindowManager.Instance.ForegroundWindowChanged -= new EventHandler<IntPtr>(this.OnWindowEvent);
      WindowManager.Instance.ForegroundWindowSizeMoveStarted -= new EventHandler<IntPtr>(this.OnWindowEvent);
      WindowManager.Instance.ForegroundWindowSizeMoveEnded -= new EventHandler<IntPtr>(this.OnWindowEvent);
      WindowManager.Instance.NewWindowOpened -= new EventHandler<IntPtr>(this.OnWindowEvent);
      WindowManager.Instance.WindowDestroyed -= new EventHandler<WindowWrapper>(this.OnWindowEvent);
    }

    private void OnWindowEvent(object sender, IntPtr foregroundHwnd) => this.UpdateLayoutReplug();

    private void OnWindowEvent(object sender, WindowWrapper destroyedWindowWrapper) => this.UpdateLayoutReplug();

    private void OnMonitorUpdateEvent(object sender, bool monitorUpdated)
    {
      // Same set of monitor IDs means nothing was plugged or unplugged, so only the snapshot is
      // refreshed.
      if (this.GenerateMonitorSetKey(this.CurLayoutReplug.DisplayInfos) == this.GenerateMonitorSetKey(WindowManager.Instance.GetMonitorList()))
      {
        this.UpdateLayoutReplug();
      }
      else
      {
        // The old snapshot is stored under the old monitor set's key before anything else, then
        // CurLayoutReplug is reset for the new set.
        this.SaveLayoutReplug();
        if (Enumerable.Count<DisplayInfo>((IEnumerable<DisplayInfo>) WindowManager.Instance.GetMonitorList()) > 1)
        {
          string key = this.GenerateMonitorSetKey(WindowManager.Instance.GetMonitorList());
          LayoutReplug layoutReplug;
          // The MonitorReplugChanged event fires only when a snapshot for the newly attached set
          // already exists, that is, when a known set has come back.
          if (this.layoutReplugData.TryGetValue(key, out layoutReplug))
          {
            EventHandler monitorReplugChanged = this.MonitorReplugChanged;
            if (monitorReplugChanged != null)
              monitorReplugChanged((object) this, new EventArgs());
          }
          WindowManager.Instance.OnRecentReplug();
          if (this.AutoRestoreLayoutOnMonitorReplug)
            this.LoadLayoutReplug();
          this.UpdateLayoutReplug();
          this.RegisterEventHandlers();
        }
        else
          this.UnregisterEventHandlers();
      }
    }

    /// <summary>
    /// Sorting the device IDs makes the key independent of enumeration order; monitors "B" and "A"
    /// give "A||B" either way.
    /// </summary>
    private string GenerateMonitorSetKey(List<DisplayInfo> DisplayInfos) => string.Join("||", (IEnumerable<string>) Enumerable.OrderBy<string, string>(Enumerable.Select<DisplayInfo, string>((IEnumerable<DisplayInfo>) DisplayInfos, (Func<DisplayInfo, string>) (x => x.MonitorDeviceID)), (Func<string, string>) (x => x)));

    private void SaveLayoutReplug()
    {
      // Snapshots for a single monitor are never cached, since replug restores only apply to
      // multi-monitor sets.
      if (this.CurLayoutReplug.DisplayInfos.Count > 1)
      {
        try
        {
          string key = this.GenerateMonitorSetKey(this.CurLayoutReplug.DisplayInfos);
          this.layoutReplugData[key] = this.CurLayoutReplug;
        }
        catch (Exception ex)
        {
          Logger.Instance.Error(LayoutManager.className, nameof (SaveLayoutReplug), "Error in saving layoutsReplug: " + ex.Message, Array.Empty<object>());
        }
      }
      this.CurLayoutReplug = new LayoutReplug();
    }

    /// <summary>
    /// Windows come in z-order, so HWndWCList keeps the front-to-back order; a window that throws
    /// is skipped and the rest are still recorded.
    /// </summary>
    private void UpdateLayoutReplug()
    {
      List<IntPtr> allReleventWindowsInZorder = WindowManager.Instance.GetAllReleventWindowsInZOrder();
      this.CurLayoutReplug.HWndWCList = new List<KeyValuePair<IntPtr, WindowConfig>>();
      foreach (IntPtr hWnd in allReleventWindowsInZorder)
      {
        try
        {
          this.CurLayoutReplug.HWndWCList.Add(this.GenerateHWndWCPair(hWnd));
        }
        catch
        {
        }
      }
      this.CurLayoutReplug.DisplayInfos = WindowManager.Instance.GetMonitorList();
    }

    private KeyValuePair<IntPtr, WindowConfig> GenerateHWndWCPair(IntPtr hWnd)
    {
      try
      {
        WindowWrapper window = WindowManager.Instance.GetWindow(hWnd);
        if (window == null)
          return new KeyValuePair<IntPtr, WindowConfig>(hWnd, new WindowConfig(false, "", "", false, new WC_MonitorInfo()
          {
            IsMaximized = false,
            IsMinimized = false,
            PlacementFrac = (0.0, 0.0, 0.0, 0.0),
            IdxMonitor = 0,
            NumMonitors = 1,
            XDpi = 96U,
            YDpi = 96U
          }));
        bool isInitialized = false;
        string processName = window.ProcessName;
        string path = window.IsWinRT ? window.AppUserModeId : window.ProcessFileName;
        bool isWinRt = window.IsWinRT;
        WC_MonitorInfo monitorInfo = new WC_MonitorInfo()
        {
          IsMaximized = window.ShowState == Native.WindowPlacementState.Maximize,
          IsMinimized = window.ShowState == Native.WindowPlacementState.Minimize || window.ShowState == Native.WindowPlacementState.ShowMinimized,
          PlacementFrac = window.PlacementFrac,
          IdxMonitor = window.IdxMonitor,
          NumMonitors = WindowManager.Instance.GetMonitorList().Count,
          XDpi = WindowManager.Instance.GetMonitorList()[window.IdxMonitor].XDpi,
          YDpi = WindowManager.Instance.GetMonitorList()[window.IdxMonitor].YDpi
        };
        WC_OptInfo wcOptInfo = new WC_OptInfo()
        {
          WindowText = window.WindowText,
          WindowClassName = window.WindowClassName,
          MainWindowTitle = window.MainWindowTitle,
          WindowStyle = window.WindowStyle,
          WindowStyleEx = window.WindowStyleEx
        };
        return new KeyValuePair<IntPtr, WindowConfig>(hWnd, new WindowConfig(isInitialized, processName, path, isWinRt, monitorInfo, wcOptInfo));
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(nameof (LayoutManager), nameof (GenerateHWndWCPair), "Failed for {0}", new object[1]
        {
          (object) ex.Message
        });
      }
      // Reached only after an exception; the pair has a zero handle and a null config, and
      // UpdateLayoutReplug still adds it.
      return new KeyValuePair<IntPtr, WindowConfig>();
    }

    private void LoadLayouts()
    {
      try
      {
        string str = File.ReadAllText(Paths.WindowLayoutsFilename);
        // An empty file leaves the empty dictionary from Initialize; a parse error is logged and
        // also leaves it unchanged.
        if (string.IsNullOrEmpty(str))
          return;
        this.LayoutList = JsonConvert.DeserializeObject<Dictionary<string, Layout>>(str);
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(LayoutManager.className, nameof (LoadLayouts), "Error loading layouts: " + ex.Message, Array.Empty<object>());
      }
    }

    private void SaveLayouts()
    {
      try
      {
        // The whole dictionary is written indented over the existing file on every save.
        string contents = JsonConvert.SerializeObject((object) this.LayoutList, Formatting.Indented);
        File.WriteAllText(Paths.WindowLayoutsFilename, contents);
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(LayoutManager.className, nameof (SaveLayouts), "Error in saving layouts: " + ex.Message, Array.Empty<object>());
      }
    }

    private void MakeDefaultLayouts()
    {
      string str1 = "research";
      string str2 = "communication";
      AppLaunchParams app1 = AppCataloger.Instance.GetAppInfo("onenote");
      AppLaunchParams app2 = AppCataloger.Instance.GetAppInfo("google chrome");
      List<AppConfig> appConfigList = new List<AppConfig>();
      if (app1 != null)
        appConfigList.Add(new AppConfig(app1.AppType, "onenoteim", app1.ExecStr, new Tuple<int, int>(0, 1), this.MakeSnapFracRectWithCompensation((0.0, 0.0, 0.5, 1.0)), false));
      if (app2 != null)
        appConfigList.Add(new AppConfig(app2.AppType, "chrome", app2.ExecStr, new Tuple<int, int>(0, 1), this.MakeSnapFracRectWithCompensation((0.5, 0.0, 0.5, 1.0)), false));
      // A missing app only logs an error; the layout is still saved with whatever entries were
      // found, possibly none.
      if (appConfigList.Count < 2)
        Logger.Instance.Error(LayoutManager.className, "MakeDefaultLayouts", "LayoutManager: " + str1 + " layout not completed because missing default app", Array.Empty<object>());
      // The last argument is 1 here, where TrySaveCurrentLayout passes the current monitor count.
      this.AddLayout(new Layout(str1, appConfigList, 1));
      AppLaunchParams app3 = AppCataloger.Instance.GetAppInfo("skype for business");
      AppLaunchParams app4 = AppCataloger.Instance.GetAppInfo("outlook");
      appConfigList = new List<AppConfig>();
      if (app3 != null)
        appConfigList.Add(new AppConfig(app3.AppType, "lync", app3.ExecStr, new Tuple<int, int>(0, 1), (0.0, 0.0, 0.5, 1.0), false));
      if (app4 != null)
        appConfigList.Add(new AppConfig(app4.AppType, "outlook", app4.ExecStr, new Tuple<int, int>(0, 1), (0.5, 0.0, 0.5, 1.0), false));
      if (appConfigList.Count < 2)
        Logger.Instance.Error(LayoutManager.className, "MakeDefaultLayouts", "LayoutManager: " + str2 + " layout not completed because missing default app", Array.Empty<object>());
      this.AddLayout(new Layout(str2, appConfigList, 1));
    }

    private (double, double, double, double) MakeSnapFracRectWithCompensation(
      (double, double, double, double) placementFrac,
      int idxMonitor = 0)
    {
      // A throwaway WindowConfig is built only so GetRealRect can turn the fractions into pixels
      // on the chosen monitor.
      WC_MonitorInfo wcMonitorInfo = new WC_MonitorInfo()
      {
        IsMaximized = false,
        PlacementFrac = placementFrac,
        IdxMonitor = idxMonitor,
        NumMonitors = WindowManager.Instance.GetMonitorList().Count
      };
      WindowConfig winConfig = new WindowConfig(true, (string) null, (string) null, true, wcMonitorInfo);
      Rect realRect1 = winConfig.GetRealRect();
      // The pixel rect is widened by 8 on the left, right and bottom but not the top, then turned
      // back into work-area fractions.
      int num1 = 8;
      Rect realRect2 = Native.RECT2Rect(new Native.RECT()
      {
        Left = (int) (realRect1.Left - (double) num1),
        Top = (int) realRect1.Top,
        Right = (int) (realRect1.Right + (double) num1),
        Bottom = (int) (realRect1.Bottom + (double) num1)
      });
      DisplayInfo monitor = WindowManager.Instance.GetMonitorList()[idxMonitor];
      // Example: on a 1920x1040 work area at the origin, a real rect of 0,0 to 960,1040 widens to
      // -8,0 to 968,1048. That gives about (-0.0042, 0, 0.508, 1.008), so the results can fall
      // outside 0..1.
      double num5 = (realRect2.Left - monitor.WorkArea.Left) / (monitor.WorkArea.Right - monitor.WorkArea.Left);
      double num6 = (realRect2.Top - monitor.WorkArea.Top) / (monitor.WorkArea.Bottom - monitor.WorkArea.Top);
      double num7 = realRect2.Width / (monitor.WorkArea.Right - monitor.WorkArea.Left);
      double num8 = realRect2.Height / (monitor.WorkArea.Bottom - monitor.WorkArea.Top);
      return (num5, num6, num7, num8);
    }

    /// <summary>
    /// Builds one group per group window in input order, then attaches popups. Any window that is
    /// neither a group window nor an attachable popup is left out of every group.
    /// </summary>
    private List<List<WindowWrapper>> GroupWindows(List<WindowWrapper> winList)
    {
      List<List<WindowWrapper>> wrapperListList = new List<List<WindowWrapper>>();
      Dictionary<(string, uint), List<int>> dictionary = new Dictionary<(string, uint), List<int>>();
      for (int index = 0; index < winList.Count; ++index)
      {
        WindowWrapper win = winList[index];
        // WinRT windows are keyed by their active process, so windows of separate WinRT apps
        // hosted the same way still land under their own app's key.
        string winProcessName = win.IsWinRT ? win.ActiveProcessName : win.ProcessName;
        uint winProcessId = win.IsWinRT ? (uint) win.ActiveProcessID : win.ProcessID;
        if (win.Is_GROUPwin)
        {
          wrapperListList.Add(new List<WindowWrapper>()
          {
            win
          });
          if (!dictionary.ContainsKey((winProcessName, winProcessId)))
            dictionary[(winProcessName, winProcessId)] = new List<int>();
          dictionary[(winProcessName, winProcessId)].Add(wrapperListList.Count - 1);
        }
      }
      for (int index = 0; index < winList.Count; ++index)
      {
        WindowWrapper win = winList[index];
        string winProcessName = win.IsWinRT ? win.ActiveProcessName : win.ProcessName;
        uint winProcessId = win.IsWinRT ? (uint) win.ActiveProcessID : win.ProcessID;
        // A popup joins a group only when its process has exactly one group window; popups of
        // processes with none, or with several, are dropped because the owner would be ambiguous.
        if (win.Is_Popup && !win.Is_GROUPwin && dictionary.ContainsKey((winProcessName, winProcessId)) && dictionary[(winProcessName, winProcessId)].Count <= 1)
          wrapperListList[dictionary[(winProcessName, winProcessId)][0]].Add(win);
      }
      return wrapperListList;
    }

    private bool AppAlreadyExist(
      AppConfig app,
      ref List<List<WindowWrapper>> windowGroups,
      out List<WindowWrapper> winGroup)
    {
      // The chosen group is removed from windowGroups, so a later app entry in the same layout
      // cannot claim the same windows.
      int index = this.BestOpenAppMatch(app, windowGroups);
      if (index < 0)
      {
        winGroup = (List<WindowWrapper>) null;
        return false;
      }
      winGroup = windowGroups[index];
      windowGroups.RemoveAt(index);
      return true;
    }

    /// <summary>
    /// Returns the index of the best group for app, or -1 when none has the same process name and
    /// the same executable path or AppUserModelID. The app must have at least one WinConfig, since
    /// only the first one is scored.
    /// </summary>
    private int BestOpenAppMatch(
      AppConfig app,
      List<List<WindowWrapper>> windowGroups)
    {
      LinkedList<(double winScore, int winGroupSizeDelta, int idxWindowGroup)> idxWinScoreSizeDelta = new LinkedList<(double winScore, int winGroupSizeDelta, int idxWindowGroup)>();
      double num1 = 0.0;
      int num2 = int.MaxValue;
      for (int index = 0; index < windowGroups.Count; ++index)
      {
        List<WindowWrapper> windowGroup = windowGroups[index];
        WindowWrapper windowWrapper = windowGroup[0];
        bool flag1 = windowWrapper.ProcessName.Equals(app.ProcessName, StringComparison.InvariantCulture);
        bool flag2 = app.IsWinRT ? windowWrapper.IsWinRT && windowWrapper.AppUserModeId.Equals(app.LaunchParams.ExecStr, StringComparison.InvariantCulture) : !windowWrapper.IsWinRT && windowWrapper.ProcessFileName.Equals(app.LaunchParams.ExecStr, StringComparison.InvariantCulture);
        if (flag1 & flag2)
        {
          // Only the group's first window is scored, against the app's first window config.
          LayoutManager.WinMatchResult winMatchResult = this.WindowScore(windowGroup[0], app.WinConfigs[0]);
          num1 = winMatchResult.Score > num1 ? winMatchResult.Score : num1;
          // Size delta measures how far the group's window count is from the number of windows the
          // app entry expects.
          int delta = Math.Abs(app.WinConfigs.Count - windowGroup.Count);
          num2 = delta < num2 ? delta : num2;
          idxWinScoreSizeDelta.AddLast((winMatchResult.Score, delta, index));
        }
      }
      if (idxWinScoreSizeDelta.Count == 0)
        return -1;
      if (idxWinScoreSizeDelta.Count == 1)
        return idxWinScoreSizeDelta.First.Value.idxWindowGroup;
      LinkedListNode<(double winScore, int winGroupSizeDelta, int idxWindowGroup)> node1;
      for (LinkedListNode<(double winScore, int winGroupSizeDelta, int idxWindowGroup)> next = idxWinScoreSizeDelta.First; next != null; next = node1)
      {
        node1 = next.Next;
        // First filter compares whole-number score parts only: scores 2.7, 2.3 and 1.9 truncate to
        // 2, 2 and 1, so only the 1.9 group is dropped.
        if (Math.Truncate(next.Value.winScore) < Math.Truncate(num1))
          idxWinScoreSizeDelta.Remove(next);
      }
      if (idxWinScoreSizeDelta.Count == 1)
        return idxWinScoreSizeDelta.First.Value.idxWindowGroup;
      // Second filter keeps only groups whose window count is closest to the expected count; in
      // the example above, deltas 0 and 1 keep only the delta-0 group.
      num2 = Enumerable.Min(idxWinScoreSizeDelta, x => x.winGroupSizeDelta);
      LinkedListNode<(double winScore, int winGroupSizeDelta, int idxWindowGroup)> node2;
      for (LinkedListNode<(double winScore, int winGroupSizeDelta, int idxWindowGroup)> next = idxWinScoreSizeDelta.First; next != null; next = node2)
      {
        node2 = next.Next;
        if (next.Value.winGroupSizeDelta > num2)
          idxWinScoreSizeDelta.Remove(next);
      }
      if (idxWinScoreSizeDelta.Count == 1)
        return idxWinScoreSizeDelta.First.Value.idxWindowGroup;
      num1 = Enumerable.Max(idxWinScoreSizeDelta, x => x.winScore);
      LinkedListNode<(double winScore, int winGroupSizeDelta, int idxWindowGroup)> node3;
      for (LinkedListNode<(double winScore, int winGroupSizeDelta, int idxWindowGroup)> next = idxWinScoreSizeDelta.First; next != null; next = node3)
      {
        node3 = next.Next;
        // Last filter compares full scores against the best remaining one. Among the survivors, the
        // group earliest in windowGroups wins.
        if (next.Value.winScore < num1)
          idxWinScoreSizeDelta.Remove(next);
      }
      return idxWinScoreSizeDelta.First.Value.idxWindowGroup;
    }

    /// <summary>
    /// Score ranges 0 to 4: one point each for exact class name, exact text and style flags, plus
    /// the fuzzy text ratio scaled to 0..1. Same class and style with 60% similar text scores 2.6.
    /// </summary>
    private LayoutManager.WinMatchResult WindowScore(WindowWrapper w, WindowConfig wc) => new LayoutManager.WinMatchResult()
    {
      WindowClassNameMatch = w.WindowClassName.Equals(wc.OptInfo.WindowClassName, StringComparison.InvariantCulture),
      WindowTextMatch = w.WindowText.Equals(wc.OptInfo.WindowText, StringComparison.InvariantCulture),
      WindowStyleMatch = this.WindowStyleMatch(w.WindowStyle, wc.OptInfo.WindowStyle),
      WindowTextFuzzyMatch = FuzzyCompare.Ratio(w.WindowText, wc.OptInfo.WindowText, RatioMethod.TokenSetRatio, true).Ratio / 100.0
    };

    /// <summary>
    /// Returns null when the app has no window configs left; otherwise it returns the windows that
    /// were matched and resized, which may be an empty list. The -1 app index marks placements that
    /// belong to no launch.
    /// </summary>
    private List<WindowWrapper> ResizeExistingApp(
      AppConfig app,
      List<WindowWrapper> winGroup,
      bool anyMatch = false)
    {
      string str = "WindowMgmt.ResizeExistingApp for " + app.AppConfigTitle;
      Dictionary<WindowWrapper, WindowConfig> dictionary = this.MatchWindows(app, winGroup, anyMatch);
      if (dictionary == null)
      {
        Logger.Instance.Info(LayoutManager.className, nameof (WindowScore), str + ": No windows were resized for existing app", Array.Empty<object>());
        return (List<WindowWrapper>) null;
      }
      foreach (KeyValuePair<WindowWrapper, WindowConfig> keyValuePair in dictionary)
        WindowManager.Instance.ResizeOrMaxWindow(keyValuePair.Key, keyValuePair.Value, -1, false);
      Logger.Instance.Info(LayoutManager.className, nameof (WindowScore), string.Format("{0}: {1} windows resized for existing app", (object) str, (object) dictionary.Count), Array.Empty<object>());
      return Enumerable.ToList<WindowWrapper>((IEnumerable<WindowWrapper>) dictionary.Keys);
    }

    private Dictionary<WindowWrapper, WindowConfig> MatchWindows(
      AppConfig app,
      List<WindowWrapper> windows,
      bool anyMatch = false)
    {
      // Null signals that the app has nothing left to place; callers treat it apart from an empty
      // result, which means nothing matched.
      if (app.WinConfigs.Count == 0)
        return (Dictionary<WindowWrapper, WindowConfig>) null;
      Dictionary<WindowWrapper, WindowConfig> dictionary1 = new Dictionary<WindowWrapper, WindowConfig>();
      // A concise app only cares about its main window, so a leading group window is paired with
      // the first config without scoring.
      if (app.IsConcise && windows[0].Is_GROUPwin)
      {
        Logger.Instance.Info(LayoutManager.className, nameof (MatchWindows), "matching concise window description=" + app.WinConfigs[0].ToString() + " with Window=" + windows[0].WindowShortName, Array.Empty<object>());
        dictionary1[windows[0]] = app.WinConfigs[0];
        return dictionary1;
      }
      // Strict threshold: the score must exceed 2, so class and style matching with any text
      // similarity qualifies (2.1), but exactly 2.0 does not.
      int num = 2;
      Dictionary<WindowConfig, List<WindowWrapper>> dictionary2 = new Dictionary<WindowConfig, List<WindowWrapper>>();
      // Configs are served in order, and each takes the first unclaimed window that clears the
      // threshold, so earlier configs get first pick.
      foreach (WindowConfig awin in app.WinConfigs)
      {
        List<WindowWrapper> windowWrapperList1 = new List<WindowWrapper>();
        bool flag = false;
        for (int idx = 0; idx < windows.Count; ++idx)
        {
          WindowWrapper winCand = windows[idx];
          if (!dictionary1.ContainsKey(winCand))
          {
            LayoutManager.WinMatchResult winMatchResult = this.WindowScore(winCand, awin);
            // Relaxed mode accepts any window with a nonzero score, which is what the timeout
            // retry relies on.
            if (anyMatch && winMatchResult.Score > 0.0)
            {
              dictionary1[winCand] = awin;
              flag = true;
              break;
            }
            if (winMatchResult.Score > (double) num)
            {
              dictionary1[winCand] = awin;
              flag = true;
              break;
            }
            // Windows below the threshold but with the same class and style are remembered as
            // fallbacks for this config.
            if (winMatchResult.WindowClassNameMatch && winMatchResult.WindowStyleMatch)
            {
              List<WindowWrapper> windowWrapperList2 = windowWrapperList1;
              windowWrapperList2.Add(winCand);
              windowWrapperList1 = windowWrapperList2;
            }
          }
        }
        // Fallbacks are kept only for configs that found no direct match.
        if (!flag && windowWrapperList1.Count > 0)
          dictionary2[awin] = windowWrapperList1;
      }
      // Each unmatched config takes its first fallback window that no other config has claimed
      // yet, so a window is never assigned twice.
      foreach (KeyValuePair<WindowConfig, List<WindowWrapper>> keyValuePair in dictionary2)
      {
        for (int index = 0; index < keyValuePair.Value.Count; ++index)
        {
          if (!dictionary1.ContainsKey(keyValuePair.Value[index]))
          {
            WindowWrapper key = keyValuePair.Value[index];
            dictionary1[key] = keyValuePair.Key;
            break;
          }
        }
      }
      return dictionary1;
    }

    /// <summary>
    /// Two styles match when every flag in the array is present in both or absent in both; all
    /// other style bits are ignored.
    /// </summary>
    private bool WindowStyleMatch(Native.WindowStyle ws, Native.WindowStyle toMatch)
    {
      foreach (Native.WindowStyle windowStyle in new Native.WindowStyle[6]
      {
        Native.WindowStyle.WS_CAPTION,
        Native.WindowStyle.WS_CHILD,
        Native.WindowStyle.WS_MINIMIZEBOX,
        Native.WindowStyle.WS_MINIMIZEBOX,
        Native.WindowStyle.WS_POPUP,
        Native.WindowStyle.WS_MAXIMIZEBOX
      })
      {
        if (ws.HasFlag((Enum) windowStyle) != toMatch.HasFlag((Enum) windowStyle))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Called through the per-app closure for every new window while that app's handler is
    /// subscribed, so it first rejects handles already placed and windows from other apps.
    /// </summary>
    private void NewWindowOpenedHandler(object sender, IntPtr newWindowhandle, int appIdx)
    {
      if (appIdx < 0)
      {
        Logger.Instance.Info(LayoutManager.className, nameof (NewWindowOpenedHandler), string.Format(" appIdx={0} < 0. Igoring!", (object) appIdx), Array.Empty<object>());
      }
      else
      {
        try
        {
          Logger.Instance.Info(LayoutManager.className, nameof (NewWindowOpenedHandler), string.Format(" CurAppConfigs[{0}] has {1} winConfigs", (object) appIdx, (object) this.CurAppConfigs[appIdx].WinConfigs.Count), Array.Empty<object>());
          if (this.hMatched.Contains(newWindowhandle))
          {
            Logger.Instance.Info(LayoutManager.className, nameof (NewWindowOpenedHandler), " handler already matched, ignoring", Array.Empty<object>());
            return;
          }
          WindowWrapper window = WindowManager.Instance.GetWindow(newWindowhandle);
          bool isWinRt1 = this.CurAppConfigs[appIdx].IsWinRT;
          // A Win32 window is rejected when either its process name or its executable path differs
          // from the config; a WinRT window is rejected when its AppUserModelID differs.
          bool flag1 = !isWinRt1 && !window.IsWinRT && (!(window.ProcessName == this.CurAppConfigs[appIdx].ProcessName) || !(window.ProcessFileName == this.CurAppConfigs[appIdx].LaunchParams.ExecStr));
          bool isWinRt2 = window.IsWinRT;
          bool flag2 = isWinRt1 && isWinRt2 && !(window.AppUserModeId == this.CurAppConfigs[appIdx].LaunchParams.ExecStr);
          if (flag1 | flag2)
          {
            Logger.Instance.Info(LayoutManager.className, nameof (NewWindowOpenedHandler), " NOT MY PROB, Looking for " + this.CurAppConfigs[appIdx].AppConfigTitle + ", got " + window.ProcessName + " | " + window.ProcessFileName + " | " + (window.IsWinRT ? window.AppUserModeId : ""), Array.Empty<object>());
            return;
          }
          // Concise path: place the group window with the first config and unsubscribe right away,
          // because later windows of the app need no placement.
          if (this.CurAppConfigs[appIdx].IsConcise && window.Is_GROUPwin)
          {
            WindowManager.Instance.ResizeOrMaxWindow(window, this.CurAppConfigs[appIdx].WinConfigs[0], appIdx, false);
            this.CurAppConfigs[appIdx].WinConfigs.RemoveAt(0);
            WindowManager.Instance.NewWindowOpened -= this.HandlerRefs[appIdx];
            this.HandlerTimers[appIdx].Dispose();
            Logger.Instance.Info(LayoutManager.className, nameof (NewWindowOpenedHandler), " Disposed handlers and timers", Array.Empty<object>());
            this.OpenedWins[appIdx].Add(window);
            this.hMatched.Add(newWindowhandle);
          }
          else
          {
            // Otherwise the single window goes through strict matching, which either places it or
            // parks it in hIncomplete.
            List<WindowWrapper> windowWrapperList = new List<WindowWrapper>()
            {
              window
            };
            this.DoMatching(windowWrapperList, appIdx);
          }
          // Once every config of the app is placed, the handler and timer are released and the app
          // stops counting as pending.
          if (this.CurAppConfigs[appIdx].WinConfigs.Count == 0)
          {
            Logger.Instance.Info(LayoutManager.className, nameof (NewWindowOpenedHandler), " " + this.CurAppConfigs[appIdx].AppConfigTitle + " done opening!", Array.Empty<object>());
            WindowManager.Instance.NewWindowOpened -= this.HandlerRefs[appIdx];
            this.HandlerTimers[appIdx].Dispose();
            --this.AppLeft;
          }
        }
        catch (NullReferenceException ex)
        {
          Logger.Instance.Warn(LayoutManager.className, nameof (NewWindowOpenedHandler), " Caught NullReferenceException.", Array.Empty<object>());
          Logger.Instance.Warn(LayoutManager.className, nameof (NewWindowOpenedHandler), "                      " + ex.StackTrace, Array.Empty<object>());
          return;
        }
        catch (Exception ex)
        {
          Logger.Instance.Warn(LayoutManager.className, nameof (NewWindowOpenedHandler), " Caught exception " + ex.Message, Array.Empty<object>());
          Logger.Instance.Warn(LayoutManager.className, nameof (NewWindowOpenedHandler), "                     " + ex.StackTrace, Array.Empty<object>());
          return;
        }
        this.DoZOrdering();
      }
    }

    /// <summary>
    /// Runs on a timer thread after the app's staggered deadline: it stops listening, gives parked
    /// windows one relaxed match, then counts the app as done whether or not all windows were
    /// placed.
    /// </summary>
    private void AppTimeoutHandler(int appIdx)
    {
      AppConfig curAppConfig = this.CurAppConfigs[appIdx];
      // The logged seconds are a fixed 10, while the real deadline set in TryOpenLayoutWithName
      // grows with the app index.
      Logger.Instance.Info(LayoutManager.className, nameof (AppTimeoutHandler), string.Format("WindowMgmt({0:0:h:mm:ss.fff})(appIdx={1}): AppConfigHandler expired for {2} after {3} seconds, with {4} windows left ({5} group windows, {6} popup windows)", (object) DateTime.Now, (object) appIdx, (object) curAppConfig.AppConfigTitle, (object) 10, (object) curAppConfig.WinConfigs.Count, (object) curAppConfig.Groups?.Count, (object) curAppConfig.Popups?.Count), Array.Empty<object>());
      this.HandlerTimers[appIdx].Dispose();
      WindowManager.Instance.NewWindowOpened -= this.HandlerRefs[appIdx];
      if (this.hIncomplete[appIdx].Count > 0)
      {
        Logger.Instance.Info(LayoutManager.className, nameof (AppTimeoutHandler), string.Format("WindowMgmt(appIdx={0}): Attempt to resize Incomplete window matches for {1}", (object) appIdx, (object) curAppConfig.AppConfigTitle), Array.Empty<object>());
        this.DoMatching(this.hIncomplete[appIdx], appIdx, true);
      }
      --this.AppLeft;
      this.DoZOrdering();
    }

    /// <summary>
    /// Strict mode accepts exactly one candidate, a newly opened window, while relaxed mode takes a
    /// list and is used for the timeout retry.
    /// </summary>
    private void DoMatching(
      List<WindowWrapper> candidates,
      int appIdx,
      bool anyMatch = false)
    {
      string str = !anyMatch ? string.Format("WindowMgmt.DoMatching(appIdx={0})", (object) appIdx) : string.Format("WindowMgmt.DoMatching relaxed(appIdx={0})", (object) appIdx);
      if (appIdx < 0)
      {
        Logger.Instance.Error(LayoutManager.className, nameof (DoMatching), string.Format("{0} called with appIdx={1}, abort!", (object) str, (object) appIdx), Array.Empty<object>());
      }
      else
      {
        if (candidates.Count > 0)
        {
          // Removes, from the caller's own list, windows already placed or no longer alive; when
          // hIncomplete is passed in, it is pruned the same way.
          for (int index = candidates.Count - 1; index >= 0; --index)
          {
            if (this.hMatched.Contains(candidates[index].WindowHandle) || !candidates[index].IsAlive)
              candidates.RemoveAt(index);
          }
        }
        if (candidates.Count == 0)
        {
          Logger.Instance.Error(LayoutManager.className, nameof (DoMatching), str + " called with 0 candidate windows, abort!", Array.Empty<object>());
        }
        else
        {
          if (!anyMatch && candidates.Count > 1)
          {
            Logger.Instance.Error(LayoutManager.className, nameof (DoMatching), string.Format("{0} called with anyMatch=false, but candidates.Count={1}, abort!", (object) str, (object) candidates.Count), Array.Empty<object>());
            return;
          }
          Dictionary<WindowWrapper, WindowConfig> dictionary = this.MatchWindows(this.CurAppConfigs[appIdx], candidates, anyMatch);
          if (dictionary == null)
          {
            Logger.Instance.Warn(LayoutManager.className, nameof (DoMatching), str + ": MatchWindows returned null, nothing to match in appConfig " + this.CurAppConfigs[appIdx].AppConfigTitle, Array.Empty<object>());
          }
          else
          {
            if (dictionary.Count == 0)
            {
              string str1 = "";
              // A strict miss parks the window for the relaxed retry at timeout; a relaxed miss is
              // only logged, because nothing follows it.
              if (candidates.Count == 1 && !anyMatch)
              {
                WindowWrapper w = candidates[0];
                str1 = string.Format("{0}: {1} with WindowStyle={2} and WindowClassName={3} does not match any requested window in {4}. Adding window to hIncomplete", (object) str, (object) w.WindowShortName, (object) w.WindowStyle, (object) w.WindowClassName, (object) this.CurAppConfigs[appIdx]);
                this.hIncomplete[appIdx].Add(w);
              }
              else if (anyMatch)
                str1 = string.Format("{0}: Incomplete matches still don't match any requested windows in {1} after relaxing constraints, it's hopeless!", (object) str, (object) this.CurAppConfigs[appIdx]);
              Logger.Instance.Info(LayoutManager.className, nameof (DoMatching), str1, Array.Empty<object>());
            }
            else
            {
              foreach (KeyValuePair<WindowWrapper, WindowConfig> keyValuePair in dictionary)
              {
                try
                {
                  Logger.Instance.Info(LayoutManager.className, nameof (DoMatching), str + ": " + keyValuePair.Key.WindowShortName + " | " + keyValuePair.Key.WindowText + " matched, resizing and updating", Array.Empty<object>());
                  WindowManager.Instance.ResizeOrMaxWindow(keyValuePair.Key, keyValuePair.Value, appIdx, false);
                  // Removing the matched config keeps it from claiming another window; the handler
                  // checks the config count after this to decide whether the app is done.
                  this.CurAppConfigs[appIdx].WinConfigs.Remove(keyValuePair.Value);
                  this.OpenedWins[appIdx].Add(keyValuePair.Key);
                  this.hMatched.Add(keyValuePair.Key.WindowHandle);
                }
                catch (Exception ex)
                {
                  Logger.Instance.Warn(LayoutManager.className, nameof (DoMatching), str + " exception: " + ex.Message, Array.Empty<object>());
                }
              }
            }
          }
        }
      }
    }

    private void DoZOrdering()
    {
      // Runs only after the launch loop has finished and no app is pending, which can first be
      // true in the loop's own tail, in a new-window handler or in a timeout.
      if (this.AppLeft != 0 || !this.LayoutIterDone)
        return;
      Logger.Instance.Info(LayoutManager.className, nameof (DoZOrdering), " Layout done openning, ordering windows", Array.Empty<object>());
      // Apps are raised from last to first, so the first app's windows end up topmost.
      for (int index = this.OpenedWins.Length - 1; index >= 0; --index)
      {
        if (this.OpenedWins[index].Count == 0)
        {
          Logger.Instance.Warn(LayoutManager.className, nameof (DoZOrdering), " No windows exist corresponding to " + this.CurAppConfigs[index].ProcessName, Array.Empty<object>());
        }
        else
        {
          foreach (WindowWrapper window in this.OpenedWins[index])
          {
            Logger.Instance.Info(LayoutManager.className, nameof (DoZOrdering), " Bringing " + window.WindowShortName + " to front", Array.Empty<object>());
            WindowManager.ForceWindowForeground(window.WindowHandle, new TimeSpan?(TimeSpan.FromMilliseconds(0.0)), false);
          }
        }
      }
    }

    /// <summary>
    /// Returns false when no snapshot exists for the current monitor set. Otherwise it re-applies
    /// each recorded placement to windows that still exist, skipping handles that have closed.
    /// </summary>
    public bool LoadLayoutReplug()
    {
      string key = this.GenerateMonitorSetKey(WindowManager.Instance.GetMonitorList());
      LayoutReplug layoutReplug;
      if (!this.layoutReplugData.TryGetValue(key, out layoutReplug))
        return false;
      foreach (KeyValuePair<IntPtr, WindowConfig> val in layoutReplug.HWndWCList)
      {
        WindowWrapper window = WindowManager.Instance.GetWindow(val.Key);
        if (window != null && window.IsAlive)
        {
          // Minimized windows are not shown; SetWindowPlacement keeps them minimized but sets
          // where they reappear when restored.
          if (val.Value.MonitorInfo.IsMinimized)
          {
            // placePosType only decides below whether the restore-to-maximized flag is added; it
            // is set when the recorded fraction covers the whole work area.
            int placePosType = val.Value.MonitorInfo.PlacementFrac.Equals((0.0, 0.0, 1.0, 1.0)) ? -3 : -1;
            int idxMonitor = val.Value.MonitorInfo.IdxMonitor;
            DisplayInfo monitor = WindowManager.Instance.GetMonitorList()[idxMonitor];
            (double item1, double item2, double item3, double item4) = val.Value.MonitorInfo.PlacementFrac;
            // Example: fractions (0.5, 0, 0.5, 1) on a monitor at Left 1920 with a 1920x1040 work
            // area give a normal rect at x 2880, y Top, 960 wide and 1040 high; all values are
            // truncated to whole pixels.
            double num1 = monitor.Left + item1 * (monitor.WorkArea.Right - monitor.WorkArea.Left);
            double num2 = monitor.Top + item2 * (monitor.WorkArea.Bottom - monitor.WorkArea.Top);
            double num3 = item3 * (monitor.WorkArea.Right - monitor.WorkArea.Left);
            double num4 = item4 * (monitor.WorkArea.Bottom - monitor.WorkArea.Top);
            double num5 = (double) (int) num3;
            double num6 = (double) (int) num4;
            Rect rect = new Rect((double) (int) num1, (double) (int) num2, num5, num6);
            Native.WINDOWPLACEMENT wndpl = new Native.WINDOWPLACEMENT();
            // The structure length must be set before the native call reads the structure.
            wndpl.Length = (uint) Marshal.SizeOf<Native.WINDOWPLACEMENT>(wndpl);
            wndpl.Flags = Native.WindowPlacementFlags.WPF_ASYNCWINDOWPLACEMENT;
            if (placePosType == -3)
              wndpl.Flags = wndpl.Flags | Native.WindowPlacementFlags.WPF_RESTORETOMAXIMIZED;
            wndpl.ShowCmd = Native.WindowPlacementState.ShowMinimized;
            wndpl.NormalPosition = Native.Rect2RECT(rect);
            Native.SetWindowPlacement(window.WindowHandle, ref wndpl);
          }
          else
            WindowManager.Instance.ResizeOrMaxWindow(window, val.Value, -1, false);
        }
      }
      WindowManager.Instance.ClearRestoreStates();
      return true;
    }

    /// <summary>
    /// An existing layout with the same name is replaced, and every add rewrites the whole layouts
    /// file.
    /// </summary>
    public void AddLayout(Layout layout)
    {
      if (layout.LayoutName == null)
      {
        Logger.Instance.Error(LayoutManager.className, nameof (AddLayout), "LayoutMnger: Null LayoutName!", Array.Empty<object>());
      }
      else
      {
        this.LayoutList[layout.LayoutName] = layout;
        this.SaveLayouts();
      }
    }

    /// <summary>
    /// The returned layout is a JSON deep copy, so callers such as TryOpenLayoutWithName can remove
    /// configs from it without changing the saved one.
    /// </summary>
    public Layout GetLayout(string layoutName)
    {
      Layout layout;
      return !this.LayoutList.TryGetValue(layoutName, out layout) ? (Layout) null : LayoutManager.Clone<Layout>(layout);
    }

    /// <summary>
    /// Returns false only for a blank or unknown name; once the layout exists it returns true, and
    /// failedLaunch counts apps whose launch threw a Win32Exception or failed as a WinRT launch.
    /// </summary>
    public bool TryOpenLayoutWithName(
      string layoutName,
      out int failedLaunch,
      bool reuseWindows = true,
      bool showDesktop = true)
    {
      failedLaunch = 0;
      if (string.IsNullOrWhiteSpace(layoutName))
        return false;
      Layout layout = this.GetLayout(layoutName);
      if (layout == null)
        return false;
      Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), "Layout " + layoutName + ": " + layout.ToString(), Array.Empty<object>());
      // All per-run state is rebuilt here, which drops references to handlers and timers from any
      // earlier open.
      this.CurAppConfigs = layout.AppConfigs;
      this.HandlerRefs = new EventHandler<IntPtr>[this.CurAppConfigs.Count];
      this.HandlerTimers = new Timer[this.CurAppConfigs.Count];
      this.OpenedWins = new List<WindowWrapper>[this.CurAppConfigs.Count];
      this.hIncomplete = new List<WindowWrapper>[this.CurAppConfigs.Count];
      for (int index = 0; index < this.CurAppConfigs.Count; ++index)
      {
        this.OpenedWins[index] = new List<WindowWrapper>();
        this.hIncomplete[index] = new List<WindowWrapper>();
      }
      this.hMatched = new HashSet<IntPtr>();
      this.AppLeft = 0;
      this.LayoutIterDone = false;
      // Open windows are collected and grouped before everything is minimized, so windows that are
      // about to be minimized can still be reused.
      List<WindowWrapper> allOpenWindows = WindowManager.Instance.GetAllOpenWindows(true, false);
      List<List<WindowWrapper>> windowGroups = this.GroupWindows(allOpenWindows);
      if (showDesktop)
        WindowManager.Instance.MinimizeAllWindows();
      for (int index1 = 0; index1 < this.CurAppConfigs.Count; ++index1)
      {
        AppConfig appConfig = this.CurAppConfigs[index1];
        List<WindowWrapper> winGroup;
        if (reuseWindows && this.AppAlreadyExist(appConfig, ref windowGroups, out winGroup))
        {
          Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), string.Format("Attempt to resizing existing {0} windows for app {1}", (object) winGroup.Count, (object) appConfig.AppConfigTitle), Array.Empty<object>());
          bool flag = false;
          List<WindowWrapper> resizedWins = this.ResizeExistingApp(appConfig, winGroup);
          if (resizedWins == null)
            Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), "Resizing existing " + appConfig.AppConfigTitle + " received resizedWins=null, will launch App", Array.Empty<object>());
          else if (resizedWins.Count == 0)
          {
            Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), " Resizing existing " + appConfig.AppConfigTitle + " found 0 matching windows, relaxing matching criteria", Array.Empty<object>());
            // A strict pass that matched nothing is retried once in relaxed mode against the same
            // group.
            resizedWins = this.ResizeExistingApp(appConfig, winGroup, true);
            if (resizedWins.Count == 0)
            {
              Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), " Resizing existing windows after relaxing match constraint for " + appConfig.AppConfigTitle + " still failed because no good match, will launch app", Array.Empty<object>());
            }
            else
            {
              Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), string.Format(" Successfully resized {0} windows for {1} after relaxing matching constraint", (object) resizedWins.Count, (object) appConfig.AppConfigTitle), Array.Empty<object>());
              flag = true;
            }
          }
          else if (resizedWins.Count > 0)
          {
            Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), string.Format("Successfully resized {0} windows for app {1}", (object) resizedWins.Count, (object) appConfig.AppConfigTitle), Array.Empty<object>());
            flag = true;
          }
          // Only an app served by existing windows skips launching. If neither pass placed a
          // window, control falls through to launching even though the group was already taken out
          // of windowGroups.
          if (flag)
          {
            this.OpenedWins[index1] = resizedWins;
            this.HandlerRefs[index1] = (EventHandler<IntPtr>) null;
            this.HandlerTimers[index1] = (Timer) null;
            continue;
          }
        }
        int num = -1;
        // The loop variable is copied because the handler and timer lambdas would otherwise all
        // see its final value.
        int idx = index1;
        this.HandlerRefs[index1] = (EventHandler<IntPtr>) ((sender, e) => this.NewWindowOpenedHandler(sender, e, idx));
        // The handler is subscribed before the process starts, so the app's first window event
        // cannot be missed.
        WindowManager.Instance.NewWindowOpened += this.HandlerRefs[index1];
        Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), string.Format("Added AppConfig handler with appIdx={0}\n {1}", (object) idx, (object) ("Launching app " + (appConfig.LaunchParams.AppName ?? "None") + ":\n{\n  appType = " + appConfig.LaunchParams.AppType + "\n  execStr to check = " + appConfig.LaunchParams.ExecStr + "\n  initFile = " + (appConfig.LaunchParams.InitFile ?? "None") + "\n  initial args = " + (appConfig.LaunchParams.Args ?? "None") + "\n  workingDir = " + (appConfig.LaunchParams.WorkingDir ?? "None") + "\n}")), Array.Empty<object>());
        // One-shot timer with staggered deadlines: app 0 expires after 10 s and app 2 after 30 s;
        // a period of -1 means it never repeats.
        this.HandlerTimers[index1] = new Timer(new TimerCallback(state => this.AppTimeoutHandler(idx)), (object) null, 10000 * (index1 + 1), -1);
        Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), string.Format("Added handler timeout with appIdx={0}", (object) idx), Array.Empty<object>());
        ++this.AppLeft;
        if (!appConfig.IsWinRT)
        {
          // An init file, when given, is started in place of the executable path.
          string str = string.IsNullOrEmpty(appConfig.LaunchParams.InitFile) ? appConfig.LaunchParams.ExecStr : appConfig.LaunchParams.InitFile;
          ProcessStartInfo startInfo = new ProcessStartInfo(str, (string) null)
          {
            WindowStyle = ProcessWindowStyle.Normal,
            FileName = str,
            WorkingDirectory = string.IsNullOrEmpty(appConfig.LaunchParams.WorkingDir) ? (string) null : appConfig.LaunchParams.WorkingDir,
            Arguments = string.IsNullOrEmpty(appConfig.LaunchParams.Args) ? (string) null : appConfig.LaunchParams.Args,
            UseShellExecute = false,
            CreateNoWindow = false
          };
          try
          {
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo);
            process.Refresh();
            num = process.Id;
          }
          catch (Exception ex)
          {
            // A Win32Exception is counted as a failed launch; any other exception cancels the app
            // the same way but is not counted.
            if (ex is System.ComponentModel.Win32Exception)
            {
              Logger.Instance.Error(LayoutManager.className, nameof (TryOpenLayoutWithName), "Exception launching Win32 process " + appConfig.AppConfigTitle + ", most likely wrong app path, canceling AppConfig handler and timeout", Array.Empty<object>());
              WindowManager.Instance.NewWindowOpened -= this.HandlerRefs[idx];
              this.HandlerTimers[idx]?.Dispose();
              --this.AppLeft;
              ++failedLaunch;
            }
            else
            {
              Logger.Instance.Error(LayoutManager.className, nameof (TryOpenLayoutWithName), "Exception launching Win32 process " + appConfig.AppConfigTitle + ", canceling AppConfig handler and timeout\n " + ex.Message, Array.Empty<object>());
              WindowManager.Instance.NewWindowOpened -= this.HandlerRefs[idx];
              this.HandlerTimers[idx]?.Dispose();
              --this.AppLeft;
            }
          }
        }
        else
        {
          try
          {
            // WinRT apps are launched by their AppUserModelID; num stays -1 when the launch
            // throws.
            num = Native.LaunchWinRTApp_ModelId(appConfig.LaunchParams.ExecStr, appConfig.LaunchParams.Args);
          }
          catch (Exception ex)
          {
            Logger.Instance.Error(LayoutManager.className, nameof (TryOpenLayoutWithName), "Exception launching WinRT process " + appConfig.AppConfigTitle + ": " + ex.Message + ", canceling AppConfig handler and timeout", Array.Empty<object>());
            WindowManager.Instance.NewWindowOpened -= this.HandlerRefs[idx];
            this.HandlerTimers[idx]?.Dispose();
            --this.AppLeft;
            ++failedLaunch;
          }
        }
        Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), string.Format("(appIdx={0}): Launched PID for {1} is {2}", (object) idx, (object) appConfig.AppConfigTitle, (object) num), Array.Empty<object>());
      }
      this.LayoutIterDone = true;
      // If every app was reused or failed to launch, AppLeft is zero here and ordering happens
      // now; otherwise the last handler or timeout triggers it.
      this.DoZOrdering();
      if (failedLaunch > 0)
        Logger.Instance.Info(LayoutManager.className, nameof (TryOpenLayoutWithName), string.Format("{0} apps failed to launch\n", (object) failedLaunch), Array.Empty<object>());
      WindowManager.Instance.ClearRestoreStates();
      return true;
    }

    public bool TrySaveCurrentLayout(string layoutName)
    {
      List<IntPtr> userVisibleWindows = WindowManager.Instance.GetUserVisibleWindows();
      List<WindowWrapper> windowWrapperList = new List<WindowWrapper>();
      Logger.Instance.Info(LayoutManager.className, nameof (TrySaveCurrentLayout), "==============Top to Bottom (z)=============", Array.Empty<object>());
      // The loop runs over a copy because a handle that throws is removed from the original list
      // inside the loop.
      foreach (IntPtr num in Enumerable.ToList<IntPtr>((IEnumerable<IntPtr>) userVisibleWindows))
      {
        try
        {
          WindowWrapper window = WindowManager.Instance.GetWindow(num);
          if (window != null && window.IsAlive)
          {
            Logger.Instance.Info(LayoutManager.className, nameof (TrySaveCurrentLayout), window.ProcessName + "+" + window.WindowText, Array.Empty<object>());
            windowWrapperList.Add(window);
          }
        }
        catch (WindowWrapperException ex)
        {
          Logger.Instance.Warn(LayoutManager.className, nameof (TrySaveCurrentLayout), "Error accessing window (" + ex.Message + "), removing handle!", Array.Empty<object>());
          userVisibleWindows.Remove(num);
        }
      }
      List<List<WindowWrapper>> wrapperListList = this.GroupWindows(windowWrapperList);
      // No group windows among the visible ones means there is nothing to save, and the layout
      // store is left unchanged.
      if (wrapperListList.Count == 0)
      {
        Logger.Instance.Error(LayoutManager.className, nameof (TrySaveCurrentLayout), "unsuccessful: No appConfigs is added to layout " + layoutName, Array.Empty<object>());
        return false;
      }
      List<AppConfig> appConfigList = new List<AppConfig>();
      foreach (List<WindowWrapper> windowWrapperList1 in wrapperListList)
      {
        if (windowWrapperList1.Count > 0)
        {
          // Each group becomes one app entry built from its first window, with the remaining
          // windows, its popups, added to that entry.
          appConfigList.Add(new AppConfig(windowWrapperList1[0]));
          for (int index = 1; index < windowWrapperList1.Count; ++index)
          {
            Enumerable.Last<AppConfig>((IEnumerable<AppConfig>) appConfigList).AddWindow(windowWrapperList1[index]);
          }
        }
      }
      Logger.Instance.Info(LayoutManager.className, nameof (TrySaveCurrentLayout), string.Format("Saving {0} appConfigs to layout {1}", (object) appConfigList.Count, (object) layoutName), Array.Empty<object>());
      // The number of monitors attached now is stored with the layout, and AddLayout writes it to
      // disk at once.
      LayoutManager.Instance.AddLayout(new Layout(layoutName, appConfigList, WindowManager.Instance.GetMonitorList().Count));
      Logger.Instance.Info(LayoutManager.className, nameof (TrySaveCurrentLayout), "Saving layout " + layoutName + ", with config", Array.Empty<object>());
      Logger.Instance.Info(LayoutManager.className, nameof (TrySaveCurrentLayout), "    " + LayoutManager.Instance.GetLayout(layoutName).ToString(), Array.Empty<object>());
      return true;
    }

    /// <summary>
    /// Deep copy by JSON round trip; only members that Newtonsoft.Json serializes and can set again
    /// survive the copy.
    /// </summary>
    public static T Clone<T>(T source) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject((object) source));

    private struct WinMatchResult
    {
      public bool WindowClassNameMatch;
      public bool WindowTextMatch;
      public bool WindowStyleMatch;
      public double WindowTextFuzzyMatch;

      /// <summary>
      /// WindowTextMatch also adds the point for exact text, so identical titles contribute 2 in
      /// total: 1 here and 1.0 from the fuzzy ratio.
      /// </summary>
      public double Score => (this.WindowClassNameMatch ? 1.0 : 0.0) + (this.WindowTextMatch ? 1.0 : 0.0) + (this.WindowStyleMatch ? 1.0 : 0.0) + this.WindowTextFuzzyMatch;
    }
  }
}
