/*
 * Builds and serves a catalog that maps lowercase app names to launch parameters. Its sources are
 * desktop shortcuts, installed packages, settings URIs, default-handler URIs and fixed hard-coded
 * entries. Beside the name map it keeps a reverse map from launch strings back to names, a set of
 * user aliases persisted as JSON, and a shingle-based fuzzy index. Update must run first on the
 * single shared instance: it loads the aliases, then either scans the Start-menu folders and
 * packages and adds the built-in entries, or adds only a fixed manual list. Every scanned or
 * hard-coded entry passes through AddWin32Entry or AddWinRTEntry, which keep the name map and the
 * reverse map in step. Lookups try an exact name, then an alias, then the shingle index, then a
 * scored fuzzy match over every name.
 */
using Evritra.StandardFuzz.Extensions;
using Evritra.Voice.Common;
using Evritra.Voice.Util;
using Evritra.Voice.Util.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Management.Deployment;

namespace Evritra.Voice.ActionEngine.WindowManagement
{
    /// <summary>
    /// The dictionaries below stay null until the first Update, so every lookup method depends on
    /// Update having run at least once on the instance returned by Instance.
    /// </summary>
    public class AppCataloger
    {
        private const string className = "AppCataloger";
        /// <summary>
        /// Created lazily on the first read of Instance and reused for every later call.
        /// </summary>
        private static AppCataloger _Instance = null;

        /// <summary>
        /// Delimiter of fuzz candidate names
        /// </summary>
        public const string FUZZ_DELIMITER = " *** ";
        

        /// <summary>
        /// Member names, lowercased through ToString, become catalog keys in
        /// GetSystemSettingsAndDefaultApps, so Browser gives "browser"; the JsonProperty values are
        /// not read by that method.
        /// </summary>
        private enum DefaultApp //M6: Use Nouns for Activation apps names
        {
            [JsonProperty("browser")]
            Browser,
            [JsonProperty("email")]
            Email,
            [JsonProperty("photos")]
            Photos,
        }

        /// <summary>
        /// As with DefaultApp, the catalog key is the lowercased member name, so DateAndTime
        /// becomes "dateandtime", not the camel-case JsonProperty value.
        /// </summary>
        private enum SystemSetting //M6: Use Nouns for Settings apps names
        {
            [JsonProperty("battery")]
            Battery,
            [JsonProperty("bluetooth")]
            Bluetooth,
            [JsonProperty("computerManagement")]
            ComputerManagement,
            [JsonProperty("controlPanel")]
            ControlPanel,
            [JsonProperty("dateAndTime")]
            DateAndTime,
            [JsonProperty("desktopBackground")]
            DesktopBackground,
            [JsonProperty("deviceManager")]
            DeviceManager,
            [JsonProperty("diskManagement")]
            DiskManagement,
            [JsonProperty("display")]
            Display,
            [JsonProperty("localServices")]
            LocalServices,
            [JsonProperty("network")]
            Network,
            [JsonProperty("powerAndSleep")]
            PowerAndSleep,
            [JsonProperty("powerOptions")]
            PowerOptions,
            [JsonProperty("programsAndFeatures")]
            ProgramsAndFeatures,
            [JsonProperty("projection")]
            Projection,
            [JsonProperty("resolution")]
            Resolution,
            [JsonProperty("safeMode")]
            SafeMode,
            [JsonProperty("scheduleManagement")]
            ScheduleManagement,
            [JsonProperty("security")]
            Security,
            [JsonProperty("soundControlPanel")]
            SoundControlPanel,
            [JsonProperty("soundMixerOptions")]
            SoundMixerOptions,
            [JsonProperty("taskManager")]
            TaskManager,
            [JsonProperty("volume")]
            Volume,
            [JsonProperty("windows")]
            Windows,
            [JsonProperty("windowsUpdate")]
            WindowsUpdate,
        }

        // from-URP path: Public directory 
        private static readonly string SystemWideMenu =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu)
              + "\\Programs";
        // from-URP path: User directory
        private static readonly string UserMenu = Environment.GetFolderPath(Environment.SpecialFolder.Programs) ?? "";

        /// <summary>
        /// Base folders for the hard-coded executable paths in ManualCatalog and
        /// ManualAddSpecialApps; those paths are concatenated from these values and added without a
        /// check that the file exists.
        /// </summary>
        private static readonly string progFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        private static readonly string progFiles86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        private static readonly string system32 = Environment.GetFolderPath(Environment.SpecialFolder.System);
        private static readonly string windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        /// <summary>
        /// Lowercase app name to launch parameters, using the default case-sensitive comparer, so
        /// callers of AddWin32Entry and AddWinRTEntry pass names already lowercased.
        /// </summary>
        private SortedDictionary<string, AppLaunchParams> appExecList;
        /// <summary>
        /// Launch string (path, URI or AUMID) to app name, compared case-insensitively; written
        /// only by the two Add*Entry methods and the package scan, so settings and default-app URIs
        /// have no reverse entry.
        /// </summary>
        private SortedDictionary<string, string> reverseAppList;
        /// <summary>
        /// User alias to app name, read from and written to Paths.ApplicationAliasFilename; the
        /// default comparer makes keys match exactly, case included.
        /// </summary>
        private SortedDictionary<string, string> appAliasList;
        /// <summary>
        /// Shingle to one app name, or to several joined by FUZZ_DELIMITER; built only on the
        /// auto-catalog path and may stay null.
        /// </summary>
        private SortedDictionary<string, string> fuzzyLookupList;

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static AppCataloger Instance
        {
            get
            {
                // The constructor only logs, so the instance holds no catalog until Update fills
                // it.
                if (_Instance == null)
                {
                    _Instance = new AppCataloger();
                }
                return _Instance;
            }
        }


        /// <summary>
        /// Private constructor to hideaway from being instantiated
        /// </summary>
        private AppCataloger()
        {
            Logger.Instance.Info(className, className, "AppCataloger private constructor");
        }

        /// <summary>
        /// The operations are heavy. Only uses Instance that's already instantiated
        /// </summary>
        /// <param name="language">language used to update</param>
        /// <param name="autoCatalog">true to default auto-cataloging</param>
        public void Update(string language, bool autoCatalog)
        {
            // Aliases load first so that GetPredefinedAlias tests against the set read from disk;
            // existing dictionaries are reused on later calls, so a repeat Update adds to and
            // overwrites the current catalog rather than starting from empty.
            LoadAliasUDE();

            appExecList = appExecList ?? new SortedDictionary<string, AppLaunchParams>();
            // Case-insensitive so GetAppNamefromExecStr finds a path whatever its casing; a path
            // and its upper-case form resolve to the same name.
            reverseAppList = reverseAppList ?? new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (autoCatalog)
            {
                // Shortcuts are scanned before packages so that a package with the same display
                // name overwrites the shortcut entry inside GetAllWinRTApps.
                GetAllWin32Apps();

                try
                {
                    // A MissingMethodException here means the packaging API calls are unavailable;
                    // it is logged and cataloging goes on without packaged apps.
                    GetAllWinRTApps();
                }
                catch (MissingMethodException e)
                {
                    Logger.Instance.Error(className, "Update",
                        $"{className}.GetAllWinRTApps: MissingMethodException: {e.Message}. " +
                        $"Cannot catalog WinRT apps because you have old Windows version!");
                }
                // Special apps may replace scanned names through the launch-string rule in
                // AddWin32Entry and AddWinRTEntry, while settings and default apps are only added
                // under names not yet taken.
                GetSpecialApps(language);
                GetSystemSettingsAndDefaultApps();
                
                CheckCatalog();

                // Predefined aliases need the full catalog to test their targets, and the fuzzy
                // index is built last so it covers every name added above.
                GetPredefinedAlias(language);
                BuildFuzzyLookup();
            }
            else
            {
                // The manual path adds a fixed list only and builds no fuzzy index, so lookups
                // rely on exact names, aliases and FuzzySearchAppName unless an earlier auto
                // Update left an index behind.
                ManualCatalog(language);
                CheckCatalog();
            }
            // Logs every catalog key, sorted, one per line.
            Logger.Instance.Info(className, "Update", "After update, AppCataloger contents:"
                            + Environment.NewLine + string.Join(Environment.NewLine + "\t",
                            appExecList.Keys.OrderBy(x => x).AsEnumerable()));
        }

        /// <summary>
        /// Values mix settings URIs with .msc, .cpl and .exe names, and all are stored with type
        /// "URI"; Display and Resolution share one URI yet become two separate catalog keys.
        /// </summary>
        private static readonly Dictionary<SystemSetting, string> SystemSettingsDict = new Dictionary<SystemSetting, string>
        {
            {SystemSetting.Battery, "ms-settings:batterysaver"},
            {SystemSetting.Bluetooth, "ms-settings:bluetooth"},
            {SystemSetting.ComputerManagement, @"compmgmt.msc"},
            {SystemSetting.ControlPanel, "control.exe"},
            {SystemSetting.DateAndTime, "ms-settings:dateandtime"},
            {SystemSetting.DesktopBackground, "ms-settings:personalization-background"},
            {SystemSetting.DeviceManager, "devmgmt.msc"},
            {SystemSetting.DiskManagement, @"diskmgmt.msc"},
            {SystemSetting.Display, "ms-settings:display"},
            {SystemSetting.LocalServices, "services.msc"},
            {SystemSetting.Network, "ms-settings:network"},
            {SystemSetting.PowerAndSleep, "ms-settings:powersleep"},
            {SystemSetting.PowerOptions, "powercfg.cpl"},
            {SystemSetting.ProgramsAndFeatures, "appwiz.cpl"},
            {SystemSetting.Projection, "ms-settings-displays-topology:projection" },
            {SystemSetting.Resolution, "ms-settings:display"},
            {SystemSetting.ScheduleManagement, @"taskschd.msc"},
            {SystemSetting.Security, @"ms-settings:windowsdefender"},
            {SystemSetting.SoundControlPanel, @"mmsys.cpl"},
            {SystemSetting.SoundMixerOptions, "ms-settings:apps-volume"},
            {SystemSetting.TaskManager, "taskmgr.exe"},
            {SystemSetting.Volume, @"sndvol.exe"},
            {SystemSetting.Windows, "ms-settings:"},
            {SystemSetting.WindowsUpdate, @"ms-settings:windowsupdate"},
        };

        /// <summary>
        /// Scheme-only URIs stored the same way as the settings, so the key "browser" carries
        /// "https:".
        /// </summary>
        private static readonly Dictionary<DefaultApp, string> DefaultAppsDict = new Dictionary<DefaultApp, string>
        {
            {DefaultApp.Browser, "https:"},
            {DefaultApp.Email, "mailto:"},
            {DefaultApp.Photos, "ms-photos:"},
        };

        /// <summary>
        /// Adds every setting, then every default app, under its lowercased enum name with type
        /// "URI" and a null fourth argument; a name already present from the scans is kept, the
        /// duplicate is only logged at debug level, and reverseAppList is left untouched.
        /// </summary>
        private void GetSystemSettingsAndDefaultApps()
        {
            // from-UWP path: Get all of the UWP system settings
            foreach (KeyValuePair<SystemSetting, string> entry in SystemSettingsDict)
            {
                if (!appExecList.ContainsKey(entry.Key.ToString().ToLowerInvariant()))
                {
                    appExecList.Add(entry.Key.ToString().ToLowerInvariant(), new AppLaunchParams(entry.Key.ToString().ToLowerInvariant(), "URI", entry.Value, null));
                }
                else
                {
                    Logger.Instance.Debug(className, "GetSystemSettingsAndDefaultApps", $"Duplicate entry for {entry.Key}. Skipping.");
                }
            }
            foreach (KeyValuePair<DefaultApp, string> entry in DefaultAppsDict)
            {
                if (!appExecList.ContainsKey(entry.Key.ToString().ToLowerInvariant()))
                {
                    appExecList.Add(entry.Key.ToString().ToLowerInvariant(), new AppLaunchParams(entry.Key.ToString().ToLowerInvariant(), "URI", entry.Value, null));
                }
                else
                {
                    Logger.Instance.Debug(className, "GetSystemSettingsAndDefaultApps", $"Duplicate entry for {entry.Key}. Skipping.");
                }
            }
        }

        /// <summary>
        /// Given executable name, search name-catalog to
        /// get execution information
        /// </summary>
        /// <param name="appName">unified app name (after being mapped to an alias)</param>
        /// <returns>AppLaunchParams of executable, null if not found</returns>
        public AppLaunchParams GetAppInfo(string appName)
        {
            // An empty catalog returns null here; the name is lowercased both for the guard and
            // for the lookup, so "Notepad" finds the key "notepad".
            if (IsAppInCataloger(appName) == false) return null;
            appExecList.TryGetValue(appName.ToLowerInvariant(), out AppLaunchParams val);
            return val;
        }

        /// <summary>
        /// Return all the names that apps can be access through
        /// </summary>
        public IReadOnlyCollection<string> AppNames
        {
            // Returns the dictionary's live key view, so it reflects later Update and
            // RemoveCatalogEntry calls.
            get { return appExecList.Keys; }
        }

        /// <summary>
        ///  Given application name/alias, get application launch information
        /// </summary>
        /// <param name="appOrAliasName">App name or alias name</param>
        /// <param name="appName">The pointer to app name, if appOrAliasName is app name, it indicates same string as appOrAliasName, if appOrAliasName is alias, it indicates mapped app name</param>
        /// <param name="appInfo">execution information, null if not found</param>
        /// <returns>true if success, false if not found</returns>
        public bool GetAppInfoFromNameOrAlias(string appOrAliasName, out string appName, out AppLaunchParams appInfo)
        {
            appName = null;
            appInfo = null;
            // appOrAliasName must not be null, because it is lowercased before the blank check;
            // the lowered form is used for every lookup below.
            var validAppOrAliasName = appOrAliasName.ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(validAppOrAliasName))
            {
                return false;
            }

            // Exact catalog hit: appName receives the caller's original text, not the lowered
            // form.
            if (appExecList.TryGetValue(validAppOrAliasName, out AppLaunchParams paramVal))
            {
                appName = appOrAliasName;
                appInfo = paramVal;
                return true;
            }

            // try alias mapping
            if (appAliasList.TryGetValue(validAppOrAliasName, out string nameVal) ||
                (fuzzyLookupList != null && fuzzyLookupList.TryGetValue(validAppOrAliasName, out nameVal)) ||
                FuzzySearchAppName(validAppOrAliasName, out nameVal))
            {
                // The sources are tried in order: the alias, then the shingle index (skipped when
                // never built), then the scored fuzzy match, and the first that succeeds sets
                // nameVal. A shingle or fuzzy result naming several apps joined by FUZZ_DELIMITER
                // is not itself a catalog key. In that case the method returns false while appName
                // still carries the joined candidates, such as "a *** b".
                appName = nameVal;
                return appExecList.TryGetValue(appName, out appInfo);
            }
            return false;
        }

        /// <summary>
        /// Return all app name alias
        /// </summary>
        public IReadOnlyDictionary<string, string> Aliases => appAliasList;

        /// <summary>
        /// Check whether an app is in the catalog or not
        /// </summary>
        /// <param name="appName">App Name to be looked up in the catalog</param>
        /// <returns></returns>
        public bool IsAppInCataloger(string appName)
        {
            // An empty catalog gives false; the name is lowercased so the check agrees with the
            // lowercase keys.
            if (!appExecList.IsNullOrEmpty() && appExecList.ContainsKey(appName.ToLowerInvariant()))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Given execution path/URI/AUMID, search is
        /// there an application which corresponds to it
        /// </summary>
        /// <param name="execStr">Execution path/URI/AUMID, etc.</param>
        /// <param name="appName">application name</param>
        /// <returns>true if found</returns>
        public bool GetAppNamefromExecStr(string execStr, out string appName)
        {
            // Lowercasing has no effect on matching because reverseAppList ignores case; an empty
            // map returns false with appName set to the empty string.
            execStr = execStr.ToLowerInvariant();
            appName = string.Empty;
            if (reverseAppList.IsNullOrEmpty())
                return false;

            if (reverseAppList.ContainsKey(execStr))
            {
                appName = reverseAppList[execStr];
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// this is based on the assumption that
        /// GetAllWin32App and GetAllWinRTApp have been executed
        /// </summary>
        private void BuildFuzzyLookup()
        {
            // Maps each shingle that ShingleFilter(1, 0) produces for every name to the names that
            // yield it. Names are visited in sorted key order, so each joined list comes out
            // sorted; if "alpha tool" and "beta tool" both yield "tool" and no app is called
            // "tool", the entry reads "alpha tool *** beta tool".
            var appShingleMap = new Dictionary<string, List<string>>();

            foreach (var appName in appExecList.Keys)
            {
                var shingles = appName.ShingleFilter(1, 0);
                foreach (var shingle in shingles)
                {
                    // A shingle equal to a real app name is left out, so the index never sends an
                    // exact app name to other apps.
                    if (appExecList.Keys.Contains(shingle))
                        continue;
                    if (!appShingleMap.ContainsKey(shingle))
                        appShingleMap.Add(shingle, new List<string>());
                    appShingleMap[shingle].Add(appName);
                }
            }

            // check that shingle lookup doesn't return an existing app name in the list
            fuzzyLookupList = new SortedDictionary<string, string>();
            // The index is replaced whole on each build, so shingles of names removed later stay
            // until the next build.
            foreach (var pair in appShingleMap)
            {
                fuzzyLookupList.Add(pair.Key, string.Join(FUZZ_DELIMITER, pair.Value));
            }
        }

        /// <summary>
        /// Check whether there's some LaunchParam that could not be launched 
        /// </summary>
        public void CheckCatalog()
        {
            foreach (KeyValuePair<string, AppLaunchParams> item in appExecList)
            {
            }
        }

        /// <summary>
        /// Manually catalog an app
        /// </summary>
        /// <param name="language">language used to update</param>
        private void ManualCatalog(string language)
        {
            // Only "en" and "english" add entries, all typed Win32 with fixed paths; any other
            // language adds nothing, and no file existence is checked.
            Logger.Instance.Info(className, "ManualCatalog", $"Updating manually App entity list, language is {language}");
            switch (language)
            {
                case "en":
                case "english":
                    // Each entry goes through AddWin32Entry, so a path already mapped under
                    // another name replaces that name.
                    AddWin32Entry(new AppLaunchParams("chrome", "Win32", progFiles86 + "\\Google\\Chrome\\Application\\chrome.exe"));
                    AddWin32Entry(new AppLaunchParams("onenote", "Win32", progFiles86 + "\\Microsoft Office\\root\\Office16\\onenote.exe"));
                    AddWin32Entry(new AppLaunchParams("word", "Win32", progFiles86 + "\\Microsoft Office\\root\\Office16\\WINWORD.exe"));
                    AddWin32Entry(new AppLaunchParams("outlook", "Win32", progFiles86 + "\\Microsoft Office\\root\\Office16\\OUTLOOK.exe"));
                    AddWin32Entry(new AppLaunchParams("powerpoint", "Win32", progFiles86 + "\\Microsoft Office\\root\\Office16\\POWERPNT.exe"));
                    AddWin32Entry(new AppLaunchParams("excel", "Win32", progFiles86 + "\\Microsoft Office\\root\\Office16\\excel.exe"));
                    AddWin32Entry(new AppLaunchParams("lync", "Win32", progFiles86 + "\\Microsoft Office\\root\\Office16\\lync.exe"));
                    AddWin32Entry(new AppLaunchParams("notepad", "Win32", system32 + "\\notepad.exe"));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Use official name from App
        /// </summary>
        /// <param name="language">language used to update</param>
        private void GetSpecialApps(string language)
        {
            ManualAddSpecialApps(language);
        }

        /// <summary>
        /// replace the mapping to alias
        /// </summary>
        /// <param name="language">language used to update</param>
        private void GetPredefinedAlias(string language)
        {
            // Only the exact code "en" fills this list; "english" and every other value add no
            // predefined alias.
            Dictionary<string, string> preDefinedAliasList = new Dictionary<string, string>();
            if (language == "en")
            {
                preDefinedAliasList.Add("notepad plus", "notepad++");
                preDefinedAliasList.Add("zip manager", "7-zip file manager");
                preDefinedAliasList.Add("zipper", "7-zip file manager");
            }

            foreach (KeyValuePair<string, string> pair in preDefinedAliasList)
            {
                // An alias is added only if the user has not defined it, it is not itself an app
                // name, and its target is a catalog key; "notepad plus" is skipped when its target
                // name was not cataloged.
                if (!appAliasList.Keys.Contains(pair.Key)
                    && !appExecList.Keys.Contains(pair.Key)
                    && appExecList.Keys.Contains(pair.Value))
                {
                    // AddAlias also writes the alias file, so every predefined alias that passes
                    // is persisted alongside the user's own.
                    AddAlias(pair.Key, pair.Value);
                }
            }

        }


        /// <summary>
        /// Manually add special apps
        /// </summary>
        /// <param name="language">language used to update</param>
        private void ManualAddSpecialApps(string language)
        {
            Logger.Instance.Info(className, "ManualAddSpecialApps", $"Updating manually App entity list for special apps, language is {language}");
            // The existence of explorer.exe gates every entry in both branches, including the zh
            // entries that point at other files, which are not checked themselves.
            var filePath = Path.Combine(windowsDir, "explorer.exe");
            switch (language)
            {
                case "en":
                case "english":
                    // The English branch adds only the file explorer entry, with the
                    // three-argument form.
                    if (System.IO.File.Exists(filePath))
                    {
                        AddWin32Entry(new AppLaunchParams("file explorer", "Win32", filePath));
                    }

                    break;
                case "zh":
                case "chinese":
                    if (System.IO.File.Exists(filePath))
                    {
                        // Six-argument form in the order ProcessShortCut uses: name, type, launch
                        // path, the same path in the slot ProcessShortCut fills with the shortcut
                        // target, arguments, working directory.
                        AddWin32Entry(new AppLaunchParams("file explorer", "Win32"
                            , filePath, filePath, null, windowsDir));
                        AddWin32Entry(new AppLaunchParams("数学输入面板", "Win32"
                            , progFiles + "\\Common Files\\Microsoft Shared\\Ink\\mip.exe"
                            , progFiles + "\\Common Files\\Microsoft Shared\\Ink\\mip.exe"
                            , null, progFiles + "\\Common Files\\Microsoft Shared\\Ink"));
                        AddWin32Entry(new AppLaunchParams("符号映射表", "Win32"
                            , system32 + "\\charmap.exe"
                            , system32 + "\\charmap.exe", null, system32 ?? ""));
                        AddWin32Entry(new AppLaunchParams("磁盘清理", "Win32"
                            , system32 + "\\cleanmgr.exe"
                            , system32 + "\\cleanmgr.exe", null, system32 ?? ""));
                        AddWin32Entry(new AppLaunchParams("性能监视器", "Win32"
                            , system32 + "\\perfmon.msc"
                            , system32 + "\\perfmon.msc", null, system32 ?? ""));
                        // Carries " /res" as arguments, so if perfmon.exe is already mapped under
                        // another name, AddWin32Entry drops this entry instead of replacing that
                        // name.
                        AddWin32Entry(new AppLaunchParams("资源监视器", "Win32"
                            , system32 + "\\perfmon.exe"
                            , system32 + "\\perfmon.exe", " /res", system32 ?? ""));
                        AddWin32Entry(new AppLaunchParams("媒体播放器", "Win32"
                            , progFiles86 + "\\Windows Media Player\\wmplayer.exe"
                            , progFiles86 + "\\Windows Media Player\\wmplayer.exe", null, progFiles86 + "\\Windows Media Player"));
                        AddWin32Entry(new AppLaunchParams("写字板", "Win32"
                            , progFiles + "\\Windows NT\\Accessories\\wordpad.exe"
                            , progFiles + "\\Windows NT\\Accessories\\wordpad.exe", null, progFiles + "\\Windows NT\\Accessories"));
                        AddWin32Entry(new AppLaunchParams("画图", "Win32", system32 + "\\mspaint.exe", system32 + "\\mspaint.exe", null, system32 ?? ""));
                        AddWin32Entry(new AppLaunchParams("截图工具", "Win32"
                            , system32 + "\\SnippingTool.exe"
                            , system32 + "\\SnippingTool.exe", null, system32 ?? ""));
                        AddWin32Entry(new AppLaunchParams("记事本", "Win32", system32 + "\\notepad.exe"
                            , system32 + "\\notepad.exe", null, system32 ?? ""));
                        AddWin32Entry(new AppLaunchParams("命令行", "Win32", system32 + "\\cmd.exe"
                            , system32 + "\\cmd.exe", null, system32 ?? ""));
                        AddWin32Entry(new AppLaunchParams("远程桌面连接", "Win32"
                            , system32 + "\\mstsc.exe", system32 + "\\mstsc.exe", null, system32 ?? ""));
                        AddWin32Entry(new AppLaunchParams("skype", "Win32"
                            , progFiles + "\\Microsoft Office\\root\\Office16\\lync.exe"
                            , progFiles + "\\Microsoft Office\\root\\Office16\\lync.exe"
                            , null, progFiles + "\\Microsoft Office\\root\\Office16"));

                        // Packaged apps are keyed by AUMID; this entry uses the default check, so
                        // it replaces any scanned name already mapped to the same AUMID unless it
                        // carries arguments.
                        AddWinRTEntry(new AppLaunchParams("计算器", "WinRT", "Microsoft.WindowsCalculator_8wekyb3d8bbwe!App"));
                        // These three entries share one AUMID and pass checkExists false. With the
                        // check and no arguments, each would evict the name added just before it,
                        // leaving only one. Without it all three names stay, and reverseAppList
                        // ends pointing at the last.
                        AddWinRTEntry(new AppLaunchParams("计时器", "WinRT", "Microsoft.WindowsAlarms_8wekyb3d8bbwe!App"), false);
                        AddWinRTEntry(new AppLaunchParams("秒表", "WinRT", "Microsoft.WindowsAlarms_8wekyb3d8bbwe!App"), false);
                        AddWinRTEntry(new AppLaunchParams("世界时钟", "WinRT", "Microsoft.WindowsAlarms_8wekyb3d8bbwe!App"), false);
                        // This and the final entry share a package prefix but differ after the
                        // '!', so they are distinct launch strings and both keep their names.
                        AddWinRTEntry(new AppLaunchParams("日历", "WinRT", "microsoft.windowscommunicationsapps_8wekyb3d8bbwe!microsoft.windowslive.calendar"));
                        AddWinRTEntry(new AppLaunchParams("相机", "WinRT", "Microsoft.WindowsCamera_8wekyb3d8bbwe!App"));
                        AddWinRTEntry(new AppLaunchParams("录音机", "WinRT", "Microsoft.WindowsSoundRecorder_8wekyb3d8bbwe!App"));
                        AddWinRTEntry(new AppLaunchParams("微软商店", "WinRT", "Microsoft.WindowsStore_8wekyb3d8bbwe!App"));
                        AddWinRTEntry(new AppLaunchParams("照片应用", "WinRT", "Microsoft.Windows.Photos_8wekyb3d8bbwe!App"));
                        AddWinRTEntry(new AppLaunchParams("酷狗音乐", "WinRT", "B5504E89.UWP_x4jnea0mfqbwc!App"));
                        AddWinRTEntry(new AppLaunchParams("地图", "WinRT", "Microsoft.WindowsMaps_8wekyb3d8bbwe!App"));
                        AddWinRTEntry(new AppLaunchParams("邮箱", "WinRT", "microsoft.windowscommunicationsapps_8wekyb3d8bbwe!microsoft.windowslive.mail"));
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Get all WinRT Apps
        /// </summary>
        private void GetAllWinRTApps()
        {
            // Starts GetAppListEntriesAsync for every package found at once, then blocks until all
            // finish; entries are read only afterwards, so task.Result below never waits.
            IEnumerable<Windows.ApplicationModel.Package> packageList = new PackageManager().FindPackagesForUser("");
            List<Task<IReadOnlyList<AppListEntry>>> taskList = new List<Task<IReadOnlyList<AppListEntry>>>();

            Stopwatch stopwatch = Stopwatch.StartNew();
            foreach (Windows.ApplicationModel.Package packageName in packageList)
            {
                taskList.Add(packageName.GetAppListEntriesAsync().AsTask());
            }
            Logger.Instance.Info(className, "GetAllWinRTApps",
                                    $"Waiting for WinRT catalog tasks to finish");
            Task[] tasks = taskList.ToArray();
            // A faulted task makes WaitAll throw before any entry from this scan is added.
            Task.WaitAll(tasks);

            stopwatch.Stop();
            Logger.Instance.Info(className, "GetAllWinRTApps", $"Getting WinRT app names took {stopwatch.ElapsedMilliseconds}ms");

            foreach (Task<IReadOnlyList<AppListEntry>> task in taskList)
            {
                foreach (AppListEntry appEntity in task.Result)
                {
                    // Names are lowercased so they meet the lowercase keys from the shortcut scan;
                    // a package with several entries yields several names.
                    var displayName = appEntity.DisplayInfo.DisplayName.ToLower();
                    try
                    {
                        // Really shouldn't happen with dictionary add by overriding but check anyways.
                        if (appExecList.ContainsKey(displayName))
                        {
                            // For this one AUMID an existing entry with the same name is kept;
                            // every other clash is logged and the packaged app overwrites the
                            // shortcut entry.
                            if (appEntity.AppUserModelId.Equals("Microsoft.MicrosoftEdge_8wekyb3d8bbwe!MicrosoftEdge"))
                            {
                                // ignoring Edge overlap
                                continue;
                            }
                            Logger.Instance.Info(className, "GetAllWinRTApps",
                                $"{className}.GetAllWinRTApps: Entry exist for app-name " +
                                $" {displayName} ({appExecList[displayName]}). Replacing with WinRT app {appEntity.AppUserModelId}");
                        }      

                        // this is an optimized line, see comment above
                        appExecList[displayName] = new AppLaunchParams(displayName, "WinRT", appEntity.AppUserModelId);
                        // one to one mapping between exexstr and app name
                        reverseAppList[appEntity.AppUserModelId] = displayName;
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Error(className, "GetAllWinRTApps",
                            $"{className}.GetAllWinRTApps: Other exception for {displayName}: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Get all Win32 apps
        /// </summary>
        private void GetAllWin32Apps()
        {
            // Scans the system-wide folder first, then the user's; TraverseDir throws
            // ArgumentException if either folder is missing, and nothing here catches it, so it
            // leaves Update.
            Logger.Instance.Info(className, "GetAllWin32Apps",
                $"{className}.GetAllWin32Apps: Cataloging SystemWideMenu apps..");
            TraverseDir(SystemWideMenu);
            Logger.Instance.Info(className, "GetAllWin32Apps",
                $"{className}.GetAllWin32Apps: Cataloging UserMenu apps...");
            TraverseDir(UserMenu);
        }

        /// <summary>
        /// Iterative depth-first walk over an explicit stack, where 300 is only the initial
        /// capacity. Each directory has its subdirectories listed, then its files; its .lnk files
        /// are processed and its subdirectories pushed last. A listing failure skips that directory
        /// together with everything below it, because the push comes last.
        /// </summary>
        private void TraverseDir(string root)
        {
            Stack<string> dirs = new Stack<string>(300);

            // Only the root is checked up front; folders that vanish during the walk reach the
            // DirectoryNotFoundException handlers instead.
            if (!Directory.Exists(root))
            {
                throw new ArgumentException("path " + root + " does not exist!");
            }

            dirs.Push(root);
            while (dirs.Count > 0)
            {
                var currentDir = dirs.Pop();
                string[] subDirs;
                try
                {
                    subDirs = Directory.GetDirectories(currentDir);
                }
                catch (UnauthorizedAccessException e)
                {
                    Logger.Instance.Error(className, "TraverseDir", $"{className}.TraverseDir: exception GetDirectories({currentDir})");
                    Logger.Instance.Error(className, "TraverseDir", e.Message);
                    continue;
                }
                catch (DirectoryNotFoundException e)
                {
                    Logger.Instance.Error(className, "TraverseDir", $"AppCatalger.TraverseDir: exception GetDirectoreis({currentDir})");
                    Logger.Instance.Error(className, "TraverseDir", e.Message);
                    continue;
                }

                string[] files;
                try
                {
                    files = Directory.GetFiles(currentDir);
                }
                catch (UnauthorizedAccessException e)
                {
                    Logger.Instance.Error(className, "TraverseDir", $"{className}.TraverseDir: exception GetFiles({currentDir})");
                    Logger.Instance.Error(className, "TraverseDir", e.Message);
                    continue;
                }
                catch (DirectoryNotFoundException e)
                {
                    Logger.Instance.Error(className, "TraverseDir", $"{className}.TraverseDir: exception GetFiles({currentDir})");
                    Logger.Instance.Error(className, "TraverseDir", e.Message);
                    continue;
                }

                foreach (var file in files)
                {
                    try
                    {
                        // Only .lnk files are examined; an exception from one shortcut is logged
                        // and the walk moves to the next file.
                        if (Path.GetExtension(file).Equals(".lnk", StringComparison.InvariantCultureIgnoreCase))
                        {
                            ProcessShortCut(file);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Error(className, "TraverseDir",
                            $"{className}.TraverseDir: exception inspecting shortcut {file}");
                        Logger.Instance.Error(className, "TraverseDir", e.Message);
                        continue;
                    }
                }

                // Subdirectories are pushed in listed order, so the last one listed is walked
                // first.
                foreach (var directory in subDirs)
                {
                    dirs.Push(directory);
                }
            }
        }

        /// <summary>
        /// Add a WinRT app
        /// </summary>
        /// <param name="entryVal">App entity launch parameter</param>
        private void AddWinRTEntry(AppLaunchParams entryVal, bool checkExists = true)
        {
            // Follows the same replace rules as AddWin32Entry, without its check for an empty type
            // or launch string.
            var displayName = entryVal.AppName;
            // The type comparison is ordinal and case-sensitive, so "winrt" is rejected.
            if (!entryVal.AppType.Equals("WinRT"))
            {
                Logger.Instance.Warn(className, "AddWinRTEntry", $"{className}.AddWinRTEntry given non-WinRT value, nothing to be done");
                return;
            }


            if (checkExists && reverseAppList.ContainsKey(entryVal.ExecStr))
            {
                // there is already an existing mapping between execStr and appName
                if (!string.IsNullOrEmpty(entryVal.Args))
                {
                    // do not overwrite existing app
                    return;
                }
                // target entry's name would be replaced with existing one
                var existingAppName = reverseAppList[entryVal.ExecStr];
                appExecList.Remove(existingAppName);
            }

            appExecList[displayName] = entryVal;
            reverseAppList[entryVal.ExecStr] = displayName;

            return;
        }


        /// <summary>
        /// Add a Win32 app
        /// </summary>
        /// <param name="entryVal">App entity launch parameter</param>
        private void AddWin32Entry(AppLaunchParams entryVal, bool checkExists = true)
        {
            // The entry is keyed by AppName exactly as given, so callers lowercase it first.
            var displayName = entryVal.AppName;

            if (string.IsNullOrEmpty(entryVal.AppType) || string.IsNullOrEmpty(entryVal.ExecStr))
            {
                Logger.Instance.Warn(className, "AddWin32Entry", $"{className}.AddWin32Entry given Invalid arguments, nothing to be done");
                return;
            }

            // Ordinal, case-sensitive type check; only the exact "Win32" passes.
            if (!entryVal.AppType.Equals("Win32"))
            {
                Logger.Instance.Warn(className, "AddWin32Entry", $"{className}.AddWin32Entry given non-Win32 value, nothing to be done");
                return;
            }

            // When the launch string is already mapped, an entry with arguments is dropped and the
            // existing name kept. An entry without arguments evicts the old name from appExecList
            // and takes its place. Shortcuts "foo" then "foo app", both targeting C:\x\foo.exe
            // without arguments, leave only "foo app"; checkExists false skips this so several
            // names can share one launch string.
            if (checkExists && reverseAppList.ContainsKey(entryVal.ExecStr))
            {
                // there is already an existing mapping between execStr and appName
                if (!string.IsNullOrEmpty(entryVal.Args))
                {
                    // do not overwrite existing app
                    return;
                }
                // target entry's name would be replaced with existing one
                var existingAppName = reverseAppList[entryVal.ExecStr];
                appExecList.Remove(existingAppName);
            }

            // The indexer overwrites any entry already under this name, and the reverse map now
            // points this launch string at the new name.
            appExecList[displayName] = entryVal;
            reverseAppList[entryVal.ExecStr] = displayName;

            return;
        }

        /// <summary>
        /// Process shortcut file(.lnk)
        /// </summary>
        /// <param name="file">shortcut file to process</param>
        private void ProcessShortCut(string file)
        {
            // get the shortcut link info
            (string name, string target, string workingDir, string args) = GetLinkInfo(file);

            // Shortcuts whose file name contains one of these words are skipped, so "Foo
            // Uninstaller" or "Foo Docs" never reach the catalog.
            var skipList = new List<string>()
            {
                "documentation", "docs", "uninstall", "uninstallation",
                "uninstaller", "install", "installation", "installer",
                "manual", "manuals"
            };

            foreach (var skip in skipList)
            {
                if (name.ContainsIgnoreCase(skip))
                    return;
            }

            // from-URP path: Other Win32 special apps
            var cleanName = name.ToLowerInvariant();

            // Only shortcuts whose target has an .exe extension, in any case, are cataloged; other
            // targets are dropped.
            if (target == null || !Path.GetExtension(target).Equals(".exe", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            var execPath = target;

            // from-URP: Handle ClickOnce apps
            // Bad example from-URP: CheckPoint VPN.appref-ms
            var clickOnceCmd = args == null ? null : execPath;
            // When arguments exist, clickOnceCmd keeps the shortcut's original target, and
            // execPath may be swapped for an executable found from the arguments; without a match
            // execPath stays the target.
            execPath = ExtractFileFromArgs(args, workingDir) ?? execPath;

            // The name comes from the shortcut file name, lowercased, and both it and the path
            // must be non-empty.
            if (!string.IsNullOrEmpty(cleanName) && !string.IsNullOrEmpty(execPath))
            {
                AddWin32Entry(new AppLaunchParams(cleanName, "Win32", execPath, clickOnceCmd, args, workingDir));
            }
        }



        /// <summary>
        /// Given arguments, and working directory find the closest
        /// </summary>
        /// <param name="args">Arguments to process</param>
        /// <param name="workingDir">working directory</param>
        /// <returns>Find executable file in args and working dir</returns>
        private string ExtractFileFromArgs(string args, string workingDir)
        {
            // Handles only arguments containing "--processStart"; any other arguments return null,
            // leaving the caller's target in place.
            if (args == null)
                return null;

            if (args.ContainsIgnoreCase("--processStart"))
            {
                // example:
                // C:\Program Files\WindowsApps\Microsoft.BingWeather_4.33.38.0_x64__8wekyb3d8bbwe\MicrosoftWeather.exe --processStart "ng5XVB2QrNjk73yVO2oVwgRtkh5VxTYbYpuvyw"

                // to extract appUrl string between quotes
                Regex regex = new Regex("\"(.*?)\"");
                MatchCollection matches = regex.Matches(args);
                // Exactly one quoted value is accepted and none or several return null, so
                // arguments `--processStart "App.exe"` yield App.exe.
                if (matches.Count > 1 || matches.Count == 0)
                    return null;

                // The quotes are trimmed and the value is treated as a file name to find anywhere
                // under workingDir.
                var closestMatch = matches[0].Value.Trim('\"');
                // relative path to executable is probably in there somewhere
                string execName = null;
                // A missing workingDir makes FindFileInDir throw ArgumentException, which is
                // logged here and leads to a null result.
                try
                {
                    execName = FindFileInDir(workingDir, closestMatch);
                }
                catch (ArgumentException e)
                {
                    Logger.Instance.Error(className, "ExtractFileFromArgs",
                        $"{className}.ExtractFileFromArgs: error traversing workingDir=" + workingDir);
                    Logger.Instance.Error(className, "ExtractFileFromArgs", e.Message);
                }

                // The found path is checked for existence again before it is returned.
                if (execName != null && File.Exists(execName))
                {
                    return execName;
                }
            }
            return null;
        }

        /// <summary>
        /// Find a file starting at a target directory (self and all subdirectories).
        /// Among all files with the name fname (could be many), the most recently modified one is returned.
        /// </summary>
        /// <param name="targetDir">Target directory to start searching</param>
        /// <param name="fname">file name to search</param>
        /// <returns>absolute path to file</returns>
        private string FindFileInDir(string targetDir, string fname)
        {
            // Walks workingDir with the same stack pattern as TraverseDir, comparing file names
            // case-insensitively. Among matches the newest last-write time wins, and ties keep the
            // first found; when nothing matches the result is null. With two copies in separate
            // subfolders, the one written more recently is returned.
            Stack<string> dirs = new Stack<string>(300);
            string newestfilename = null;
            // MinValue only seeds the variable; the first match sets both fields directly.
            DateTime newestDateModified = DateTime.MinValue;
            if (!Directory.Exists(targetDir))
            {
                throw new ArgumentException($"{className}.FindFileInDir: targetDir " + targetDir + " invalid");
            }

            dirs.Push(targetDir);
            while (dirs.Count > 0)
            {
                var currentDir = dirs.Pop();
                string[] subDirs;
                try
                {
                    subDirs = Directory.GetDirectories(currentDir);
                }
                catch (UnauthorizedAccessException e)
                {
                    Logger.Instance.Error(className, "FindFileInDir", e);
                    continue;
                }
                catch (DirectoryNotFoundException e)
                {
                    Logger.Instance.Error(className, "FindFileInDir", e);
                    continue;
                }

                string[] files = null;
                try
                {
                    files = Directory.GetFiles(currentDir);
                }
                catch (UnauthorizedAccessException e)
                {
                    Logger.Instance.Error(className, "FindFileInDir", e);
                    continue;
                }
                catch (FileNotFoundException e) // filename, directory name, or volume lable syntax is incorrect
                {
                    Logger.Instance.Error(className, "FindFileInDir", e);
                    continue;
                }

                foreach (var file in files)
                {
                    if (Path.GetFileName(file).Equals(fname, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (newestfilename == null)
                        {
                            newestfilename = file;
                            newestDateModified = File.GetLastWriteTime(file);
                        }
                        else
                        {
                            // compare the dateTime
                            DateTime currentDateModified = File.GetLastWriteTime(file);
                            if (currentDateModified > newestDateModified)
                            {
                                newestfilename = file;
                                newestDateModified = currentDateModified;
                            }
                        }
                    }
                }

                foreach (var directory in subDirs)
                {
                    dirs.Push(directory);
                }
            }
            // Null when no file under targetDir had the requested name.
            return newestfilename;
        }

        /// <summary>
        /// Given a path to a shortcut file (.lnk), return the name, target, working directory and arguments
        /// </summary>
        /// <param name="path">path to shortcut</param>
        /// <returns>4 string tuple of name, target, working directory, arguments</returns>
        public static (string appName, string target, string workingDir, string arguments) GetLinkInfo(string path)
        {
            // Loads the shortcut through the shell's COM ShellLink object and reads target,
            // working directory and arguments into one reused 260-character buffer. Each getter
            // overwrites that buffer, so each value is turned into a string before the next call.
            // The name is the .lnk file name without extension, not data read from the link.
            Native.ShellLink shellLink = new Native.ShellLink();
            ((Native.IPersistFile)shellLink).Load(path, 0);
            StringBuilder str = new StringBuilder(260);
            var appName = Path.GetFileNameWithoutExtension(path);
            ((Native.IShellLinkW)shellLink).GetPath(str, str.Capacity, out Native.WIN32_FIND_DATAW data, default(Native.SLGP_FLAGS));
            var ret = str.ToString();
            ((Native.IShellLinkW)shellLink).GetWorkingDirectory(str, str.Capacity);
            var workingDir = str.ToString();
            ((Native.IShellLinkW)shellLink).GetArguments(str, str.Capacity);
            var args = str.ToString();
            // Tuple order (name, target, working directory, arguments) matches the deconstruction
            // in ProcessShortCut.
            return (appName, ret, workingDir, args);
        }

        /// <summary>
        /// Remove App Data Entry from appExecList
        /// </summary>
        /// <param name="appName">Application name of the entry to be removed</param>
        public void RemoveCatalogEntry(string appName)
        {
            // The key must match exactly, as this method does not lowercase. Both maps are updated
            // so the launch string no longer resolves, but the fuzzy index is left as built.
            if (appExecList.ContainsKey(appName))
            {
                string execStr = appExecList[appName].ExecStr;
                reverseAppList.Remove(execStr);
                appExecList.Remove(appName);
                Logger.Instance.Info(className, "RemoveCatalogEntry", $"AppCataloger: Removed catalog entry {appName}");
            }
            else
            {
                Logger.Instance.Warn(className, "RemoveCatalogEntry", $"AppCataloger: Requested app={appName} for remove invalid");
            }
        }

        /// <summary>
        /// load UEDAlisList
        /// </summary>
        private void LoadAliasUDE()
        {
            // Runs at the start of every Update. A missing file, empty content or a read or parse
            // failure keeps the current aliases, and the map is created empty only when it was
            // still null, so alias lookups after this never see null.
            if (File.Exists(Paths.ApplicationAliasFilename))
            {
                try
                {
                    var aliasUDEString = File.ReadAllText(Paths.ApplicationAliasFilename);
                    // An empty file keeps the existing aliases rather than clearing them.
                    if (string.IsNullOrEmpty(aliasUDEString))
                    {
                        appAliasList = appAliasList ?? new SortedDictionary<string, string>();
                        return;
                    }
                    // If reading or parsing fails, appAliasList keeps its previous value, or is created empty if absent.
                    appAliasList = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(aliasUDEString) ?? appAliasList ?? new SortedDictionary<string, string>();
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(className, "LoadAliasUDE", "Error loading layouts: " + e?.Message);
                    appAliasList = appAliasList ?? new SortedDictionary<string, string>();
                }
            }
            else
            {
                Logger.Instance.Error(className, "LoadAliasUDE", "'" + Paths.ApplicationAliasFilename + "' not exist ...");
                appAliasList = appAliasList ?? new SortedDictionary<string, string>();
            }
        }

        /// <summary>
        /// save appAliasList;
        /// </summary>
        private void SaveAliasUDE()
        {
            try
            {
                // Writes the whole map, indented, replacing the file; a failure is only logged and
                // the in-memory change remains.
                string aliasUDEString = JsonConvert.SerializeObject(appAliasList, Formatting.Indented);
                File.WriteAllText(Paths.ApplicationAliasFilename, aliasUDEString);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "SaveAliasUDE", "Error in saving AliasUDE: " + e?.Message);
            }
        }

        /// <summary>
        /// Add a app name alias
        /// </summary>
        /// <param name="aliasName"> alias name</param>
        /// <param name="appName">app name</param>
        public void AddAlias(string aliasName, string appName)
        {
            // Null arguments are refused; appName is not checked against the catalog.
            if (aliasName == null || appName == null)
            {
                Logger.Instance.Warn(className, "AddAlias", $"{className}: Null aliasName/appName!");
                return;
            }
            appAliasList = appAliasList ?? new SortedDictionary<string, string>();
            // Overwrites any existing alias of that name. Keys are stored as given, while
            // GetAppInfoFromNameOrAlias looks up lowercased text, so only lowercase alias keys are
            // reached by that lookup.
            appAliasList[aliasName] = appName;
            // Saved at once, so every call rewrites the alias file.
            SaveAliasUDE();
        }

        /// <summary>
        /// Remove a app name alias
        /// </summary>
        /// <param name="aliasName"> alias name</param>
        /// <param name="appName">app name</param>
        public void RemoveAlias(string aliasName, string appName)
        {
            // Before any Update the map may be null, and then nothing happens.
            if (appAliasList == null)
                return;
            if (aliasName == null || appName == null)
            {
                Logger.Instance.Warn(className, "RemoveAlias", "Null aliasName/appName!");
                return;
            }

            // Removes by alias key; an absent key changes nothing, but the file is still
            // rewritten.
            appAliasList.Remove(aliasName);
            SaveAliasUDE();
        }

        /// <summary>
        ///  Fuzzy Keyquery key name from Dictionary of AppExecList.
        /// </summary>
        /// <param name="keyName">keyName to fuzzy search</param>
        /// <param name="appInfoList">app info list</param>
        /// <returns>return false if not found. return true if found.</returns>
        private bool FuzzyKeyqueryFromDictionaryOfAppExecList(string keyName, out List<AppLaunchParams> appInfoList)
        {
            // Collects every catalog entry whose name contains keyName as an ordinal,
            // case-sensitive substring, in sorted name order, so "note" matches both "notepad" and
            // "onenote". No match returns false with an empty list, not null.
            appInfoList = new List<AppLaunchParams>();
            foreach (var appNameVal in appExecList.Keys.Where(x => x.Contains(keyName)).Select(x => appExecList[x]))
            {
                appInfoList.Add(appNameVal);
            }

            if (appInfoList.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fuzzy search app name.
        /// </summary>
        /// <param name="keyName">keyName to fuzzy search</param>
        /// <param name="appNamesVal">app names</param>
        /// <returns>true is found.</returns>
        private bool FuzzySearchAppName(string keyName, out string appNamesVal)
        {
            // Scores keyName against every catalog name with the library's tokenized ratio and
            // keeps all names tied at the best score. Those names are accepted only when the score
            // is above 70. Scores 82, 82 and 40 return the two 82 names joined by FUZZ_DELIMITER
            // in sorted order; a best score of exactly 70 returns false.
            var fuzzyResults = new List<Evritra.StandardFuzz.FuzzyResult>();
            foreach (var appRegDepotEntry in appExecList)
            {
                var fuzzyResult = Evritra.StandardFuzz.FuzzyCompare.Ratio(keyName, appRegDepotEntry.Key, Evritra.StandardFuzz.RatioMethod.Tokenized, true);
                // Target records which name produced each score so that tied names can be reported
                // together.
                fuzzyResult.Target = appRegDepotEntry.Key;
                fuzzyResults.Add(fuzzyResult);
            }

            var maxRatio = fuzzyResults.Max(r => r.Ratio);
            var maxRatioNames = string.Join(FUZZ_DELIMITER, fuzzyResults.Where(r => r.Ratio == maxRatio).Select(r => r.Target));
            if (maxRatio > 70d)
            {
                appNamesVal = maxRatioNames;
                return true;
            }
            else
            {
                appNamesVal = null;
                return false;
            }
        }
    }
}
