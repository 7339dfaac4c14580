/*
 * Resolves spoken or typed application names to local launch targets and starts them. A private
 * singleton rebuilds an in-memory keyword table on every lookup: first hard-coded rows for system
 * tools and settings pages, then rows for shortcuts found in Start-menu and desktop folders and
 * for packaged apps read from the current user's registry, each keyed by a lower-case pinyin
 * keyword. GetAppItem and GetAppItemPriority reduce the query to pinyin and try three matches in
 * turn: exact, keyword-contains-query, then query-contains-keyword. Each match takes the first row
 * in insertion order. The static helpers then start the chosen item by its type, through Process,
 * ShellExecute, an activation manager or a simulated key sequence. A separate list of player
 * process names, which a remote configuration can replace, feeds the active-video check.
 */
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.Common.AppControl;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using File = System.IO.File;

namespace Evritra.Voice.VoiceClientModule.Module.AppControl
{
    /// <summary>
    /// Used through Instance only, because the constructor is private. The keyword table and the
    /// discovered-app list are instance state. The launch helpers are static, so they need no
    /// table, except OpenOfficeFile(OfficeFileType, string), which goes through
    /// Instance.GetAppItem.
    /// </summary>
    internal class LocalAppManager
    {
        /// <summary>
        /// Public so other code can refer to the same name. GetCookbookItem builds the packaged-app
        /// id from the key by appending "!App".
        /// </summary>
        public const string COOKBOOK_APP_NAME = "豆果美食";
        public const string COOKBOOK_KEY_NAME = @"C332D401.4988470D603CE_cv02vbeq7fctc";

        /// <summary>
        /// Replaced by a new table on every RefreshLocalAppInfo call, so each lookup sees a freshly
        /// built table. Row order sets match priority, because every Find method takes the first
        /// hit.
        /// </summary>
        private DataTable _allAppsDataTable { get; set; }

        /// <summary>
        /// Accumulates shortcut and packaged-app items across refreshes. Nothing in this class
        /// removes items, so an item found by an earlier scan stays in the list. Duplicates are
        /// kept out by case-insensitive FullName checks when items are added.
        /// </summary>
        List<LocalAppItem> _allLocalApps = new List<LocalAppItem>();

        /// <summary>
        /// Consulted by SearchUniversalApp before it reads the AppName registry value, keyed by the
        /// SplashScreen subkey name.
        /// </summary>
        Dictionary<string, string> _uapName = new Dictionary<string, string>();
        /// <summary>
        /// Filled from AppNameConverter at construction. Each value is tested as a substring of a
        /// shortcut's name, and each matching key becomes an extra pinyin keyword row for that
        /// shortcut.
        /// </summary>
        Dictionary<string, string> _win32Name = new Dictionary<string, string>();
        /// <summary>
        /// Argument overrides keyed by item Name. LocalArgumentStandardize applies them to every
        /// item returned by the lookup methods.
        /// </summary>
        Dictionary<string, string> _argumentsHash = new Dictionary<string, string>();
        /// <summary>
        /// Process names handed to CoreAudioWrapper.IsAudioActivity. The constructor fills
        /// defaults, and QueyVideoCheckList can replace them.
        /// </summary>
        List<string> _videoCheckList = new List<string>();

        /// <summary>
        /// Display name given to the optional entry built from the registry install path below.
        /// </summary>
        private const string SMARTHOME_APP_NAME = "智慧联想";
        private const string SMARTHOME_EXE_NAME = @"SmartHome.exe";
        private const string SMARTHOME_KEY = @"EvritraInstallPath";
        /// <summary>
        /// Checked before the native path, so the WOW6432Node value wins when both exist.
        /// </summary>
        private const string SMARTHOME_INSTALL_PATH_64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Evritra\PcManager\";
        private const string SMARTHOME_INSTALL_PATH_32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\PcManager\";
        private const string PRODUCT_CONF_URL = "https://config.vendor.example/client/ClientCfg";

        /// <summary>
        /// Tag passed as the first argument to every Logger call in this class.
        /// </summary>
        private static string ClassName = typeof(LocalAppManager).Name;
        private static object _sLock = new object();
        private static LocalAppManager _sInstance;
        /// <summary>
        /// Lazily created singleton using double-checked locking on _sLock.
        /// </summary>
        public static LocalAppManager Instance
        {
            get
            {
                // Fast path that takes no lock once the instance exists.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        // Re-checked inside the lock, so two threads that both saw null still
                        // create only one instance.
                        if (_sInstance == null)
                        {
                            _sInstance = new LocalAppManager();
                        }
                    }
                }
                return _sInstance;
            }
        }

        #region 本地应用查询初始化加载

        /// <summary>
        /// Loads the name dictionaries first, then the default player list. The keyword table is
        /// not built here. Each lookup builds it through RefreshLocalAppInfo.
        /// </summary>
        private LocalAppManager()
        {
            InitLocalHashtable();

            //Initial Video Check List
            _videoCheckList.Add("PotPlayerMini");
            _videoCheckList.Add("PotPlayerMini64");
            _videoCheckList.Add("GOM");
            _videoCheckList.Add("KMPlayer");
            _videoCheckList.Add("KMPlayer64");
            _videoCheckList.Add("vlc");
            _videoCheckList.Add("VLC.Universal");
            _videoCheckList.Add("wmplayer");
            _videoCheckList.Add("Video.UI");
        }

        /// <summary>
        /// 从云端查询视频播放器列表
        /// </summary>
        public async Task<bool> QueyVideoCheckList()
        {
            // Runs the synchronous HttpWebRequest on a thread-pool thread, so awaiting callers are
            // not blocked. The result is true on a parsed response and false on any exception.
            return await Task.Run(() =>
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(PRODUCT_CONF_URL);
                    // NoCacheNoStore makes every call fetch the configuration from the server
                    // instead of a local cache.
                    HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                    request.CachePolicy = noCachePolicy;
                    request.Method = "GET";
                    request.ContentType = "Content-Type:application/json;charset=UTF-8";
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream httpreponseStream = response.GetResponseStream();
                    StreamReader streamReader = new StreamReader(httpreponseStream, Encoding.GetEncoding("utf-8"));
                    string responseContent = streamReader.ReadToEnd();
                    // The response and reader are closed only on the success path. An exception
                    // before this point goes straight to the catch block.
                    response.Close();
                    streamReader.Close();
                    httpreponseStream.Close();

                    JObject obj = JObject.Parse(responseContent);
                    // If the JSON has no "videoApps" key, the existing list, defaults included, is
                    // left untouched. The method still returns true.
                    if (obj != null && obj["videoApps"] != null)
                    {
                        // The list is cleared only once the key is present. An empty "videoApps"
                        // array therefore leaves the list empty, and no process counts as a video
                        // player.
                        _videoCheckList.Clear();
                        for (int i = 0; i < obj["videoApps"].Count(); i++)
                        {
                            JToken objtoken = obj["videoApps"][i];
                            // Entries without an "appname" field are skipped. Each remaining
                            // field's text is added as given.
                            if (objtoken != null && objtoken["appname"] != null)
                            {
                                _videoCheckList.Add(objtoken["appname"].ToString());
                            }
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure, such as a network error, a non-JSON body or a "videoApps" value
                    // that cannot be indexed, is logged and reported as false. If the error
                    // happens after Clear, the list holds only the names added before it.
                    Logger.Instance.Error(ClassName, "QueyVideoCheckList", "Exception: {0}", ex.Message);
                    return false;
                }
            });
        }
        #endregion

        /// <summary>
        /// 本地应用管理器是否存在活跃的视频
        /// </summary>
        public bool HasActivedVideo()
        {
            //播放器仍在播放？
            return CoreAudioWrapper.IsAudioActivity(_videoCheckList);
        }

        #region 通过 Shell 启动 程序

        /// <summary>
        /// 以 shell 的方式启动一个应用，支持中文，基本不会失败
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public static bool OpenAppWithShell(string keyword)
        {
            Logger.Instance.Info(ClassName, "OpenAppWithShell", "Begin, app: {0}", keyword);
            bool result = false;
            try
            {
                // The Win32 ShellExecute contract treats a return value above 32 as success and
                // values of 32 or below as error codes, hence the check that follows.
                IntPtr ip = NativeHelper.ShellExecute(IntPtr.Zero, "open", keyword, "", "", ShowCommands.SW_SHOWNORMAL);
                if ((long) ip > 32)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OpenAppWithShell", "End, open app fail: {0}, exception is: {1}", keyword, ex.Message);

                // Only an exception from the native call gets here. A ShellExecute failure code
                // falls through with result still false.
                return false;
            }

            Logger.Instance.Info(ClassName, "OpenAppWithShell", "End, open app: {0}, result is {1}", keyword, result);
            return result;
        }

        /// <summary>
        /// 以 shell 的方式启动一个办公应用，支持中文，基本不会失败
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool OpenOfficeAppWithShell(OfficeFileType type)
        {
            Logger.Instance.Info(ClassName, "OpenOfficeAppWithShell", "Begin, OfficeFileType is: {0}", type);
            bool result = false;
            try
            {
                string fullname = "";
                // Maps the Office type to a name the shell can resolve. An unlisted type leaves
                // fullname as the empty string, which is still passed to ShellExecute.
                switch (type)
                {
                    case OfficeFileType.MSPowerpoint:
                        fullname = "POWERPNT";
                        break;
                    case OfficeFileType.MSExcel:
                        fullname = "Excel";
                        break;
                    case OfficeFileType.MSWord:
                        fullname = "winword";
                        break;
                    default:
                        break;
                }
                IntPtr ip = NativeHelper.ShellExecute(IntPtr.Zero, "open", fullname, "", "", ShowCommands.SW_SHOWNORMAL);
                if ((long) ip > 32)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OpenOfficeAppWithShell", "End, open office app fail: {0}, exception is: {1}", type, ex.Message);
                return false;
            }
            Logger.Instance.Info(ClassName, "OpenOfficeAppWithShell", "End, OfficeFileType is: {0}, result is {1}", type, result);
            return result;
        }

        /// <summary>
        /// 打开有安装路径的路径
        /// </summary>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public static bool OpenOfficeApp(OfficeFileType fileType)
        {
            // Opens the application with no document, because fileFullName defaults to null.
            return OpenOfficeFile(fileType);
        }

        /// <summary>
        /// 打开有有安装路径的office应用指定文件
        /// </summary>
        /// <param name="fileType"></param>
        /// <param name="fileFullName"></param>
        /// <returns></returns>
        public static bool OpenOfficeFile(OfficeFileType fileType, string fileFullName = null)
        {
            Logger.Instance.Info(ClassName, "OpenOfficeFile", "Begin, fileFullName is: {0}", fileFullName);
            bool result = false;
            try
            {
                string searchname = "";
                // The search name is run through the full GetAppItem pipeline (pinyin, then exact,
                // partial and contained matching), not looked up directly.
                switch (fileType)
                {
                    case OfficeFileType.MSPowerpoint:
                        searchname = "PowerPoint";
                        break;
                    case OfficeFileType.MSExcel:
                        searchname = "Excel";
                        break;
                    case OfficeFileType.MSWord:
                        searchname = "Word";
                        break;
                    default:
                        break;
                }
                // When GetAppItem finds nothing it returns null, and reading FullName throws. The
                // catch block then returns false. An unlisted type gives an empty search name,
                // GetAppItem returns null, and the result is false. This calls
                // NativeHelper.LaunchDesktopApp directly, not this class's LaunchDesktopApp.
                result = NativeHelper.LaunchDesktopApp(Instance.GetAppItem(searchname).FullName, fileFullName);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OpenOfficeFile", "End, open office file fail: {0}, exception is: {1}", fileFullName, ex.Message);
                return false;
            }
            Logger.Instance.Info(ClassName, "OpenOfficeFile", "End, fileFullName is: {0}, result is {1}", fileFullName, result);
            return result;
        }

        /// <summary>
        /// 用指定的程序路径打开office文件
        /// </summary>
        /// <param name="exeFullPath"></param>
        /// <param name="fileFullName"></param>
        /// <returns></returns>
        public static bool OpenOfficeFile(string exeFullPath, string fileFullName)
        {
            Logger.Instance.Info(ClassName, "OpenOfficeFile", "Begin, exe FullPath is: {0}, fileFullName is: {1}", exeFullPath, fileFullName);
            bool result = false;
            try
            {
                // Starts the given executable with the file path as its argument. Any exception is
                // logged and returns false.
                result = NativeHelper.LaunchDesktopApp(exeFullPath, fileFullName);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OpenOfficeFile", "End, open office file fail: {0}, exception is: {1}", fileFullName, ex.Message);
                return false;
            }
            Logger.Instance.Info(ClassName, "OpenOfficeFile", "End, fileFullName is: {0}, result is {1}", fileFullName, result);
            return result;
        }


        /// <summary>
        /// Starts a path with optional arguments. An empty or null path returns false before any
        /// attempt. The result is true once a start call returns without throwing.
        /// </summary>
        public static bool LaunchDesktopApp(string pathname, string param)
        {
            Logger.Instance.Info(ClassName, "LaunchDesktopApp", "Begin, pathname is: {0}, param is: {1}", pathname, param);
            bool result = false;
            if (string.IsNullOrEmpty(pathname))
            {
                Logger.Instance.Error(ClassName, "LaunchDesktopApp", "End, pathname is null");
                return false;
            }
            try
            {
                // A 64-bit process on a 64-bit OS always uses Process.Start, whether or not the
                // path exists as a file.
                if (Environment.Is64BitOperatingSystem && Environment.Is64BitProcess)
                {
                    Process p = new Process
                    {
                        StartInfo =
                    {
                        FileName = pathname,
                        Arguments = param
                    }
                    };
                    p.Start();
                    result = true;
                }
                else
                {
                    // In the other cases an existing file goes through
                    // NativeHelper.LaunchDesktopApp, and its result is returned unchanged.
                    if (File.Exists(pathname))
                    {
                        result = NativeHelper.LaunchDesktopApp(pathname, param);
                    }
                    else
                    {
                        // A path that is not an existing file, such as a bare command name like
                        // "notepad" from the table, falls back to Process.Start.
                        Process p = new Process
                        {
                            StartInfo =
                        {
                            FileName = pathname,
                            Arguments = param
                        }
                        };
                        p.Start();
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "LaunchDesktopApp", "End, open app {0} fail, exception is: {1}", pathname, ex.Message);
                return false;
            }

            Logger.Instance.Info(ClassName, "LaunchDesktopApp", "End, pathname is: {0}, result is {1}", pathname, result);
            return result;
        }

        /// <summary>
        /// Used for Systempage rows, whose Execute values in the table are .cpl files, .msc
        /// consoles, RunDLL32 and ms-settings URIs, so every launch goes through Process.Start with
        /// the row's arguments.
        /// </summary>
        public static bool LaunchSystempage(string pathname, string param)
        {
            Logger.Instance.Info(ClassName, "LaunchSystempage", "Begin, pathname is: {0}, param is: {1}", pathname, param);
            bool result = false;
            if (string.IsNullOrEmpty(pathname))
            {
                // Returns false before any start attempt when the table row has no Execute value.
                Logger.Instance.Error(ClassName, "param", "End, pathname is null");
                return false;
            }

            try
            {
                Process p = new Process
                {
                    StartInfo =
                    {
                        FileName = pathname,
                        Arguments = param
                    }
                };
                p.Start();
                result = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "LaunchSystempage", "End, open app {0} fail, exception is {1}", pathname, ex.Message);

                return false;
            }

            Logger.Instance.Info(ClassName, "LaunchSystempage", "End, pathname is {0}, result is {1}", pathname, result);
            return result;
        }

        /// <summary>
        /// Activates a packaged app by its id and returns the process id. 0 means failure, because
        /// pid starts at 0 and an exception is only logged.
        /// </summary>
        public static uint LaunchUniversalApp(string fullname, string args = null)
        {
            uint pid = 0;
            try
            {
                Logger.Instance.Info(ClassName, "LaunchUniversalApp", "app name {0}", fullname);
                ApplicationActivationManager appActiveManager = new ApplicationActivationManager();
                // args may be null, which is the default when called from Launch.
                appActiveManager.ActivateApplication(fullname, args, ActivateOptions.None, out pid);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "LaunchUniversalApp", ex.Message);
            }

            return pid;
        }

        //此电脑、图片图片等
        public static bool OpenSecialFolder(string pathname)
        {
            Logger.Instance.Info(ClassName, "OpenSecialFolder", "Begin, pathname is: {0}", pathname);
            bool result = false;
            if (string.IsNullOrEmpty(pathname))
            {
                Logger.Instance.Error(ClassName, "param", "End, pathname is null");
                return false;
            }

            try
            {
                Process p = new Process
                {
                    StartInfo =
                    {
                        FileName = pathname
                    }
                };
                p.Start();
                result = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OpenSecialFolder", "End, open folder {0} fail, exception is {1}", pathname, ex.Message);

                return false;
            }

            Logger.Instance.Info(ClassName, "OpenSecialFolder", "End, pathname is {0}, result is {1}", pathname, result);
            return result;
        }

        /// <summary>
        /// Dispatches on the item's type. A null item returns false. Universal apps succeed when a
        /// nonzero pid comes back. Websites always report true, because OpenWebsite swallows its
        /// own errors.
        /// </summary>
        public static bool Launch(LocalAppItem app)
        {
            if (app == null)
            {
                return false;
            }
            else if (app.Type == AppType.UniversalApp)
            {
                // A zero pid from LaunchUniversalApp, whether an activation failure or an
                // exception, becomes false.
                return LaunchUniversalApp(app.FullName) == 0 ? false : true;
            }
            else if (app.Type == AppType.DesktopApp)
            {
                return LaunchDesktopApp(app.FullName, app.Arguments);
            }
            else if (app.Type == AppType.WebSite)
            {
                // The result is not checked, so true is returned even if the browser failed to
                // start.
                OpenWebsite(app.FullName);
                return true;
            }
            else if (app.Type == AppType.Systempage)
            {
                return LaunchSystempage(app.FullName, app.Arguments);
            }
            else if (app.Type == AppType.Folder)
            {
                return OpenSecialFolder(app.FullName);
            }
            // Reached only for types without a branch above, such as the Office rows. Those return
            // false unless FullName is one of these two settings names.
            if (app.FullName.Equals("设置") || app.FullName.Equals("系统设置"))
            {
                // Sends four key events: two keys pressed in order, then released in reverse
                // order, using the Win32 keybd_event flag 2 for key-up. No window or process
                // handle is checked, so the method always returns true here.
                NativeHelper.keybd_event(0x5B, 0, 0, 0);
                NativeHelper.keybd_event(0x49, 0, 0, 0);
                NativeHelper.keybd_event(0x49, 0, 2, 0);
                NativeHelper.keybd_event(0x5B, 0, 2, 0); 
                return true;
            }
            return false;
        }

        /// <summary>
        /// Encodes the URL with StringHelper.UrlEncodeUTF8 and opens it maximized. Every exception
        /// is discarded, so callers get no failure signal.
        /// </summary>
        public static void OpenWebsite(string url)
        {
            try
            {
                // ProcessStartInfo is given only a file name, so the encoded URL is opened by
                // whatever program handles it.
                ProcessStartInfo processStartInfo = new ProcessStartInfo(StringHelper.UrlEncodeUTF8(url));
                processStartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                Process.Start(processStartInfo);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 打开搜索浏览器
        /// </summary>
        /// <param name="arg"></param>
        public static void OpenSearch(string arg)
        {
            try
            {
                // The search text is appended to the query string before the whole URL is encoded.
                // Failures are discarded as in OpenWebsite.
                ProcessStartInfo processStartInfo = new ProcessStartInfo(StringHelper.UrlEncodeUTF8("https://wwww.bing.com/search?q=" + arg));
                processStartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                Process.Start(processStartInfo);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// Same pipeline as GetAppItem, with one extra first step. The raw short name is first
        /// mapped by AppNameConverter.TryToGetEvritraSoft, and a mapped name is tried only for an
        /// exact keyword match before the normal matching runs.
        /// </summary>
        public LocalAppItem GetAppItemPriority(string shortname, string longname = null)
        {
            // Rebuilds the whole keyword table, including the folder and registry scans, on every
            // call.
            RefreshLocalAppInfo();
            LocalAppItem appitem = null;
            try
            {
                //深度学习特化
                if (!string.IsNullOrEmpty(shortname))
                {
                    // Uses the caller's original text. Standardization into a keyword happens only
                    // after this special lookup fails.
                    string evritraSoft = AppNameConverter.Instance.TryToGetEvritraSoft(shortname);
                    if (!string.IsNullOrEmpty(evritraSoft))
                    {
                        evritraSoft = ConvertChineseToPinyin(evritraSoft).ToLower();
                        // Only an exact match is accepted for the mapped name. A miss falls
                        // through to normal matching on the standardized short name.
                        appitem = FindEqualKeyword(evritraSoft);

                        if (appitem != null)
                        {
                            appitem.Arguments = LocalArgumentStandardize(appitem);
                            return appitem;
                        }
                    }
                    // Standardization via AppNameConverter.InputKeywordStandardize comes before
                    // pinyin conversion, so the converter sees the original characters.
                    shortname = AppNameConverter.Instance.InputKeywordStandardize(shortname).ToLower(); //去掉"打开", lower是windows的特性
                    shortname = ConvertChineseToPinyin(shortname).ToLower();
                }

                if (!string.IsNullOrEmpty(longname))
                {
                    longname = ConvertChineseToPinyin(longname).ToLower();
                }

                //全文匹配
                appitem = FindEqualKeyword(shortname);
                // Exact matches win over any partial match, so an input equal to a keyword never
                // resolves to a longer keyword that merely contains it.
                if (appitem != null)
                {
                    appitem.Arguments = LocalArgumentStandardize(appitem);
                    return appitem;
                }

                //部分匹配
                appitem = FindPartialKeyword(shortname);
                // Second tier: the first row whose keyword contains the query.
                if (appitem != null)
                {
                    appitem.Arguments = LocalArgumentStandardize(appitem);
                    return appitem;
                }

                //字符匹配
                appitem = FindMatchedKeyword(shortname);
                // Last tier: the first row whose keyword appears inside the query, such as a
                // longer phrase that contains an app keyword.
                if (appitem != null)
                {
                    appitem.Arguments = LocalArgumentStandardize(appitem);
                    return appitem;
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and the method returns null, the same result as no match.
                Logger.Instance.Error(ClassName, "GetAppItemPublic", "FindEqualKeyword error: {0}.", ex.Message);
            }
            return null;
        }

        LocalAppItem GetAppItemPrivate(string shortname, string longname = null)
        {
            return null;
        }

        /// <summary>
        /// 本地应用核心函数
        /// </summary>
        /// <param name="shortname"></param>
        /// <param name="longname"></param>
        /// <returns></returns>
        public LocalAppItem GetAppItem(string shortname, string longname = null)
        {
            // Rebuilds the table first, so apps installed since the last call are found. The cost
            // is a full folder and registry scan on every lookup.
            RefreshLocalAppInfo();

            LocalAppItem appitem = null;
            try
            {
                if (!string.IsNullOrEmpty(shortname))
                {
                    // A null or empty short name skips conversion. Every Find method then returns
                    // null for it, so the method returns null.
                    shortname = AppNameConverter.Instance.InputKeywordStandardize(shortname).ToLower(); //去掉"打开", lower是windows的特性
                    shortname = ConvertChineseToPinyin(shortname).ToLower();
                }
                if (!string.IsNullOrEmpty(longname))
                {
                    longname = ConvertChineseToPinyin(longname).ToLower();
                }

                //全文匹配
                appitem = FindEqualKeyword(shortname);
                // Worked trace: a query reduced to "jishi" has no exact row. The partial tier
                // finds the built-in row "jishiben", since that keyword contains "jishi", and
                // returns the notepad item.
                if (appitem != null)
                {
                    // Replaces Arguments with any override registered for this item's Name in
                    // _argumentsHash.
                    appitem.Arguments = LocalArgumentStandardize(appitem);
                    return appitem;
                }

                //部分匹配
                appitem = FindPartialKeyword(shortname);
                if (appitem != null)
                {
                    // Partial hits take the earliest row whose keyword contains the query, so
                    // built-in rows beat scanned shortcuts when both contain it.
                    appitem.Arguments = LocalArgumentStandardize(appitem);
                    return appitem;
                }

                //字符匹配
                appitem = FindMatchedKeyword(shortname);
                if (appitem != null)
                {
                    // A query of "dakaijishiben" would reach this tier and match "jishiben", since
                    // the query contains that keyword.
                    appitem.Arguments = LocalArgumentStandardize(appitem);
                    return appitem;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetAppItem", "FindEqualKeyword error: {0}.", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Public entry point for rebuilding the keyword table. Every lookup method calls it before
        /// matching.
        /// </summary>
        public void RefreshLocalAppInfo()
        {
            InitialDataTable();
        }

        #region 辅助方法

        /// <summary>
        /// Returns the registered override for the item's Name when one exists, and otherwise the
        /// item's own Arguments.
        /// </summary>
        string LocalArgumentStandardize(LocalAppItem appItem)
        {
            if (_argumentsHash.ContainsKey(appItem.Name))
            {
                return _argumentsHash[appItem.Name];
            }

            return appItem.Arguments;
        }

        /// <summary>
        /// Runs once from the constructor. The Add call would throw on a duplicate key if this ran
        /// a second time on the same instance.
        /// </summary>
        private void InitLocalHashtable()
        {
            _win32Name = AppNameConverter.Instance.GetWin32NameDictionary();
            _argumentsHash.Add("Internet Explorer", "https://www.vendor.example");
        }

        /// <summary>
        /// Builds the keyword table in a fixed order that sets match priority: hard-coded rows,
        /// optional vendor rows, settings pages, the Videos folder, then scanned shortcuts and
        /// packaged apps. An exception anywhere stops the remaining steps, leaving only the rows
        /// added so far.
        /// </summary>
        private void InitialDataTable()
        {
            try
            {
                // A new table replaces the old one, so rows never pile up across refreshes the way
                // _allLocalApps items do.
                _allAppsDataTable = new DataTable("KeywordsCollection");
                _allAppsDataTable.Columns.Add("Keyword", Type.GetType("System.String"));
                _allAppsDataTable.Columns.Add("Name", Type.GetType("System.String"));
                // The Type column stores AppType as a byte. The Find methods cast it back with
                // Field<byte>.
                _allAppsDataTable.Columns.Add("Type", Type.GetType("System.Byte"));
                _allAppsDataTable.Columns.Add("Execute", Type.GetType("System.String"));
                _allAppsDataTable.Columns.Add("Argument1", Type.GetType("System.String"));
                _allAppsDataTable.Columns.Add("Argument2", Type.GetType("System.String"));

                // Hard-coded rows come first, so they take priority over scanned shortcuts for the
                // same keyword.
                AddDataToDataTable(_allAppsDataTable, "jishiben", "记事本", (byte)AppType.DesktopApp, "notepad", "", "");
                AddDataToDataTable(_allAppsDataTable, "huatuban", "画图板", (byte)AppType.DesktopApp, "mspaint", "", "");
                AddDataToDataTable(_allAppsDataTable, "huatu", "画图", (byte)AppType.DesktopApp, "mspaint", "", "");
                AddDataToDataTable(_allAppsDataTable, "liulanqi", "浏览器", (byte)AppType.WebSite, "www.vendor.example", "", "");
                AddDataToDataTable(_allAppsDataTable, "wodediannao", "我的电脑", (byte)AppType.DesktopApp, "explorer", "", "");
                AddDataToDataTable(_allAppsDataTable, "cidiannao", "此电脑", (byte)AppType.DesktopApp, "explorer", "", "");

                AddDataToDataTable(_allAppsDataTable, "wenjianguanliqi", "文件管理器", (byte)AppType.DesktopApp, "explorer", "", "");
                AddDataToDataTable(_allAppsDataTable, "ziyuanguanliqi", "资源管理器", (byte)AppType.DesktopApp, "explorer", "", "");

                AddDataToDataTable(_allAppsDataTable, "kongzhitai", "控制台", (byte)AppType.DesktopApp, "cmd", "", "");
                AddDataToDataTable(_allAppsDataTable, "minglinghang", "命令行", (byte)AppType.DesktopApp, "cmd", "", "");
                // Several names have more than one keyword row, such as alternative pinyin
                // readings, all pointing at the same target.
                AddDataToDataTable(_allAppsDataTable, "minglingxing", "命令行", (byte)AppType.DesktopApp, "cmd", "", "");
                // Office rows use AppType.Office, which Launch has no branch for.
                AddDataToDataTable(_allAppsDataTable, "yanshiwendang", "演示文档", (byte)AppType.Office, "PPT", "", "");
                AddDataToDataTable(_allAppsDataTable, "zuijindeyanshiwendang", "最近的演示文档", (byte)AppType.Office, "PPT", "", "");
                AddDataToDataTable(_allAppsDataTable, "pptwendang", "演示文档", (byte)AppType.Office, "PPT", "", "");
                AddDataToDataTable(_allAppsDataTable, "zuijindepptwendang", "最近的演示文档", (byte)AppType.Office, "PPT", "", "");
                AddDataToDataTable(_allAppsDataTable, "fuhaoyingshebiao", "符号映射表", (byte)AppType.DesktopApp, "charmap", "", "");

                // GetCookbookItem always returns an item, so these three keyword rows are always
                // added.
                LocalAppItem itemCookbook = GetCookbookItem();
                if (itemCookbook != null)
                {
                    AddDataToDataTable(_allAppsDataTable, "cookbook", itemCookbook.Name, (byte)itemCookbook.Type, itemCookbook.FullName, itemCookbook.Arguments, "");
                    AddDataToDataTable(_allAppsDataTable, "caipu", itemCookbook.Name, (byte)itemCookbook.Type, itemCookbook.FullName, itemCookbook.Arguments, "");
                    AddDataToDataTable(_allAppsDataTable, "douguomeishi", itemCookbook.Name, (byte)itemCookbook.Type, itemCookbook.FullName, itemCookbook.Arguments, "");
                }
                // Added only when a registry install path for this entry exists.
                LocalAppItem itemSmartHome = GetSmartHomeItem();
                if (itemSmartHome != null)
                {
                    AddDataToDataTable(_allAppsDataTable, "zhihuilianxiang", itemSmartHome.Name, (byte)itemSmartHome.Type, itemSmartHome.FullName, itemSmartHome.Arguments, "");
                    AddDataToDataTable(_allAppsDataTable, "smarthome", itemSmartHome.Name, (byte)itemSmartHome.Type, itemSmartHome.FullName, itemSmartHome.Arguments, "");
                }

                // Control Panel is launched through RunDLL32 with the shell32 entry point as
                // Argument1. Argument1 becomes the item's Arguments in the Find methods.
                AddDataToDataTable(_allAppsDataTable, "kongzhimianban", "控制面板", (byte)AppType.Systempage, "RunDLL32", "shell32.dll,Control_RunDLL", "");
                AddDataToDataTable(_allAppsDataTable, "chengxuxiezai", "程序卸载", (byte)AppType.Systempage, "appwiz.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "xiezaichengxu", "卸载程序", (byte)AppType.Systempage, "appwiz.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "chengxuhegongneng", "程序和功能", (byte)AppType.Systempage, "appwiz.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "anzhuangshanchu", "安装删除", (byte)AppType.Systempage, "appwiz.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "beijingshezhi", "背景设置", (byte)AppType.Systempage, "ms-settings:personalization-background", "", "");
                AddDataToDataTable(_allAppsDataTable, "xianshishezhi", "显示设置", (byte)AppType.Systempage, "ms-settings:display", "", "");
                AddDataToDataTable(_allAppsDataTable, "dianyuanguanli", "电源管理", (byte)AppType.Systempage, "powercfg.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "dianyuanshezhi", "电源设置", (byte)AppType.Systempage, "powercfg.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "dianyuanxuanxiang", "电源选项", (byte)AppType.Systempage, "powercfg.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "jisuanjiguanli", "计算机管理", (byte)AppType.Systempage, "compmgmt.msc", "", "");
                AddDataToDataTable(_allAppsDataTable, "shebeiguanliqi", "设备管理器", (byte)AppType.Systempage, "devmgmt.msc", "", "");
                AddDataToDataTable(_allAppsDataTable, "cipanguanli", "磁盘管理", (byte)AppType.Systempage, "diskmgmt.msc", "", "");
                AddDataToDataTable(_allAppsDataTable, "renwuguanliqi", "任务管理器", (byte)AppType.Systempage, "taskmgr", "", "");
                AddDataToDataTable(_allAppsDataTable, "wangluolianjie", "网络连接", (byte)AppType.Systempage, "ncpa.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "wangluoshezhi", "网络设置", (byte)AppType.Systempage, "ncpa.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "shijianshezhi", "时间设置", (byte)AppType.Systempage, "timedate.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "riqishezhi", "日期设置", (byte)AppType.Systempage, "timedate.cpl", "", "");
                AddDataToDataTable(_allAppsDataTable, "bendefuwu", "本地服务", (byte)AppType.Systempage, "services.msc", "", "");
                AddDataToDataTable(_allAppsDataTable, "bendifuwu", "本地服务", (byte)AppType.Systempage, "services.msc", "", "");

                // Three keywords share the bare ms-settings: URI, which opens the Settings app's
                // main page.
                AddDataToDataTable(_allAppsDataTable, "xitongshezhi", "系统设置", (byte)AppType.Systempage, @"ms-settings:", "", "");
                AddDataToDataTable(_allAppsDataTable, "shezhiyemian", "设置页面", (byte)AppType.Systempage, "ms-settings:", "", "");
                AddDataToDataTable(_allAppsDataTable, "shezhi", "设置", (byte)AppType.Systempage, "ms-settings:", "", "");

                // A Folder row whose target is this user's Videos path, resolved at build time.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                AddDataToDataTable(_allAppsDataTable, "shipin", "视频", (byte)AppType.Folder, path, "", "");

                // Shortcuts in the all-users Start-menu programs folder are scanned first.
                string fullpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
                SearchLnkInFolder(fullpath);
                // The per-user programs folder is skipped when the process runs under the SYSTEM
                // account.
                if (!Environment.UserName.Equals("system", StringComparison.OrdinalIgnoreCase))
                {
                    fullpath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                    SearchLnkInFolder(fullpath);
                }
                // Desktop shortcuts are collected after the Start-menu ones. Since the lists
                // dedupe by path, a given path is added only once.
                SearchLnkInDesktop();
                SearchLnkInPublicDesktop();

                // Packaged apps are read last, so their items follow all shortcuts in
                // _allLocalApps.
                SearchUniversalApp();

                // Turns every collected item into keyword rows. Items found by earlier refreshes
                // are included, because the list persists.
                AddLocalAppToDataTable(_allAppsDataTable, _allLocalApps);

                // Called after all other rows, so anything it adds has the lowest priority.
                AddWebLink(_allAppsDataTable);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "InitialDataTable", "InitialDataTable is failed, error message is {0}.", ex.Message);
            }

        }

        /// <summary>
        /// Adds one row. Empty or null keywords are dropped, so every row has a non-empty keyword.
        /// Without that, the contained-keyword match would succeed for every query. A failed insert
        /// is logged and skipped.
        /// </summary>
        private void AddDataToDataTable(DataTable dt, string keyword, string name, byte type, string execute, string arg1, string arg2)
        {
            try
            {
                if (string.IsNullOrEmpty(keyword))
                {
                    return;
                }

                DataRow dr = dt.NewRow();
                dr["Keyword"] = keyword;
                dr["Name"] = name;
                dr["Type"] = type;
                dr["Execute"] = execute;
                dr["Argument1"] = arg1;
                dr["Argument2"] = arg2;
                dt.Rows.Add(dr);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "AddDataToDataTable", "AddDataToDataTable is failed, error message is {0}.", ex.Message);
            }

        }

        /// <summary>
        /// Adds one or more rows per discovered item: one keyword per matching _win32Name key, plus
        /// the item's own name in pinyin. It then adds fixed rows for the music and mail keywords,
        /// using a discovered item when one exists.
        /// </summary>
        private void AddLocalAppToDataTable(DataTable dt, List<LocalAppItem> localAppItems)
        {
            try
            {
                List<string> win32Candidates = null;

                foreach (LocalAppItem item in localAppItems)
                {
                    if (!string.IsNullOrEmpty(item.Name))
                    {
                        string name = item.Name;
                        string ext = ".lnk";
                        // Cuts the name at its first ".lnk", so "Foo.lnk" becomes "Foo". Names
                        // without it, such as packaged-app names, are used whole.
                        int index = item.Name.IndexOf(ext);
                        if (-1 != index)
                        {
                            name = item.Name.Substring(0, index);
                        }

                        // Collects every dictionary key whose value occurs in the name. Each key
                        // gets its own keyword row pointing at this item.
                        win32Candidates = _win32Name.Where(q => name.Contains(q.Value)).Select(q => q.Key).ToList();
                        if (win32Candidates.Count > 0)
                        {
                            foreach (var win32can in win32Candidates)
                            {
                                AddDataToDataTable(dt, ConvertChineseToPinyin(win32can).ToLower(), name, (byte)item.Type, item.FullName,
                                item.Arguments, "");
                            }
                        }

                        // The item's own pinyin keyword follows its alias rows, so an alias and
                        // the name both resolve to the same item.
                        AddDataToDataTable(dt, ConvertChineseToPinyin(name).ToLower(), name, (byte)item.Type, item.FullName,
                            item.Arguments, "");
                    }

                }

                //music
                var songQuerys = localAppItems.Where(item => (null != item.Name && item.Name.Equals("酷我音乐")));
                // When an item with this exact name was discovered, only the "yinyue" keyword gets
                // its real target.
                if (null != songQuerys && songQuerys.Count() > 0)
                {
                    LocalAppItem itemFound = songQuerys.First();
                    AddDataToDataTable(dt, "yinyue", "酷我音乐", (byte)itemFound.Type, itemFound.FullName, itemFound.Arguments, "");
                }
                else
                {
                    // With no such item, placeholder rows with a null Execute are added. A match
                    // on them returns an item with a null FullName.
                    AddDataToDataTable(dt, "kuwoyinyue", "酷我音乐", (byte)AppType.DesktopApp, null, null, null);
                    AddDataToDataTable(dt, "yinyue", "酷我音乐", (byte)AppType.DesktopApp, null, null, null);
                }

                //mail
                var mailQuerys = localAppItems.Where(item => (null != item.Name && item.Name.Contains("Outlook")));
                // The first discovered item whose name contains the substring serves both mail
                // keywords.
                if (null != mailQuerys && mailQuerys.Count() > 0)
                {
                    LocalAppItem itemFound = mailQuerys.First();
                    AddDataToDataTable(dt, "youxiang", "邮箱", (byte)itemFound.Type, itemFound.FullName, itemFound.Arguments, "");
                    AddDataToDataTable(dt, "youjian", "邮件", (byte)itemFound.Type, itemFound.FullName, itemFound.Arguments, "");
                }
                else
                {
                    // Otherwise both keywords point at a fixed packaged-app id of type
                    // UniversalApp.
                    AddDataToDataTable(dt, "youxiang", "邮箱", (byte)AppType.UniversalApp, @"microsoft.windowscommunicationsapps_8wekyb3d8bbwe!microsoft.windowslive.mail", "", "");
                    AddDataToDataTable(dt, "youjian", "邮件", (byte)AppType.UniversalApp, @"microsoft.windowscommunicationsapps_8wekyb3d8bbwe!microsoft.windowslive.mail", "", "");
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "AddLocalAppToDataTable", "AddLocalAppToDataTable is failed, error message is {0}.", ex.Message);
            }

        }


        private void AddWebLink(DataTable dt)
        {
        }

        /// <summary>
        /// Returns "" when PinyinConverter throws. AddDataToDataTable then drops the row, and the
        /// lookups treat the empty query as no match.
        /// </summary>
        private string ConvertChineseToPinyin(string text)
        {
            string result = "";
            try
            {
                result = PinyinConverter.GetPinyin(text);
            }
            catch (Exception ex)
            {
                result = "";
                Logger.Instance.Error(ClassName, "ConvertChineseToPinyin", "ConvertChineseToPinyin is failed, error message is {0}.", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 查找关键字精确匹配
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        private LocalAppItem FindEqualKeyword(string keyword)
        {
            // Exact-match tier. An empty keyword returns null at once.
            if (string.IsNullOrEmpty(keyword))
            {
                return null;
            }

            LocalAppItem appitem = null;
            try
            {
                // Deferred query. Count and each First call below re-run the scan over the table.
                IEnumerable<DataRow> resultQuery = from dr in _allAppsDataTable.AsEnumerable()
                                                   where keyword.Equals(dr.Field<string>("Keyword"))
                                                   select dr;
                if (resultQuery.Count() >= 1)
                {
                    // Only the first matching row is used, so row order decides between duplicate
                    // keywords.
                    appitem = new LocalAppItem((AppType)resultQuery.First().Field<byte>("Type"));
                    appitem.Name = resultQuery.First().Field<string>("Name");
                    appitem.FullName = resultQuery.First().Field<string>("Execute");
                    appitem.Arguments = resultQuery.First().Field<string>("Argument1");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "FindMatchedKeyword", "FindMatchedKeyword is failed, error message is {0}.", ex.Message);
            }

            return appitem;
        }

        /// <summary>
        /// Matches rows whose keyword is a substring of the query. For example, "dakaijishiben"
        /// contains "jishiben".
        /// </summary>
        private LocalAppItem FindMatchedKeyword(string pinyin)
        {
            if (string.IsNullOrEmpty(pinyin))
            {
                return null;
            }

            LocalAppItem appitem = null;
            try
            {
                // Relies on the non-empty keyword rule kept by AddDataToDataTable. An empty
                // keyword would be contained in every query.
                IEnumerable<DataRow> resultQuery = from dr in _allAppsDataTable.AsEnumerable()
                                                   where pinyin.Contains(dr.Field<string>("Keyword"))
                                                   select dr;
                if (resultQuery.Count() >= 1)
                {
                    appitem = new LocalAppItem((AppType)resultQuery.First().Field<byte>("Type"));
                    appitem.Name = resultQuery.First().Field<string>("Name");
                    appitem.FullName = resultQuery.First().Field<string>("Execute");
                    appitem.Arguments = resultQuery.First().Field<string>("Argument1");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "FindMatchedKeyword", "FindMatchedKeyword is failed, error message is {0}.", ex.Message);
            }

            return appitem;
        }

        /// <summary>
        /// Matches rows whose keyword contains the query. For example, "huatu" matches "huatuban"
        /// first, since that row precedes the "huatu" row.
        /// </summary>
        private LocalAppItem FindPartialKeyword(string pinyin)
        {
            if (string.IsNullOrEmpty(pinyin))
            {
                return null;
            }

            LocalAppItem appitem = null;
            try
            {
                // Keywords are never null here because AddDataToDataTable skips empty ones, so
                // Contains is always called on a string.
                IEnumerable<DataRow> resultQuery = from dr in _allAppsDataTable.AsEnumerable()
                                                   where dr.Field<string>("Keyword").Contains(pinyin)
                                                   select dr;
                if (resultQuery.Count() >= 1)
                {
                    appitem = new LocalAppItem((AppType)resultQuery.First().Field<byte>("Type"));
                    appitem.Name = resultQuery.First().Field<string>("Name");
                    appitem.FullName = resultQuery.First().Field<string>("Execute");
                    appitem.Arguments = resultQuery.First().Field<string>("Argument1");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "FindMatchedKeyword", "FindMatchedKeyword is failed, error message is {0}.", ex.Message);
            }

            return appitem;
        }

        /// <summary>
        /// Always returns a new item, with no check that the package is installed.
        /// </summary>
        public LocalAppItem GetCookbookItem()
        {
            LocalAppItem itemCookbook = new LocalAppItem(AppType.UniversalApp)
            {
                Name = COOKBOOK_APP_NAME,
                FullName = COOKBOOK_KEY_NAME + "!App",
            };
            return itemCookbook;
        }

        /// <summary>
        /// Returns null when neither registry path holds an install directory, and InitialDataTable
        /// then adds no rows for it. Otherwise the executable path is the install directory joined
        /// with the file name.
        /// </summary>
        private LocalAppItem GetSmartHomeItem()
        {
            string settingPath = GetSmartHomeInstallPath();
            if (string.IsNullOrEmpty(settingPath))
            {
                return null;
            }
            LocalAppItem itemSmartHome = new LocalAppItem(AppType.DesktopApp)
            {
                Name = SMARTHOME_APP_NAME,
                FullName = System.IO.Path.Combine(settingPath, SMARTHOME_EXE_NAME),
            };
            return itemSmartHome;
        }

        private string GetSmartHomeInstallPath()
        {
            string subKeyValue = SMARTHOME_KEY;
            // Registry.GetValue returns null when the key or value is missing. A non-string value
            // also becomes null through "as string".
            string smartHomeexepath = Registry.GetValue(SMARTHOME_INSTALL_PATH_64, subKeyValue, null) as string;
            if (!string.IsNullOrEmpty(smartHomeexepath))
            {
                return smartHomeexepath;
            }
            smartHomeexepath = Registry.GetValue(SMARTHOME_INSTALL_PATH_32, subKeyValue, null) as string;
            if (!string.IsNullOrEmpty(smartHomeexepath))
            {
                return smartHomeexepath;
            }
            return null;
        }


        #endregion

        #region 执行方法

        /// <summary>
        /// 搜索本地商店应用
        /// </summary>
        private void SearchUniversalApp()
        {
            try
            {
                // Each subkey under this per-user path is one package. Its SplashScreen children
                // are used as application ids, and its Schemas child may hold the package full
                // name.
                const string path = @"SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\SystemAppData\";

                // Without this key no packaged apps are collected. The method logs and returns.
                RegistryKey topKey = Registry.CurrentUser.OpenSubKey(path, false);
                if (topKey == null)
                {
                    Logger.Instance.Error(ClassName, "SearchUniversalApp", "can't open registry");
                    return;
                }

                foreach (string subKeyName in topKey.GetSubKeyNames())
                {
                    // Packages without a SplashScreen subkey are skipped entirely.
                    RegistryKey appKey = Registry.CurrentUser.OpenSubKey(path + subKeyName + "\\SplashScreen\\", false);
                    if (appKey != null)
                    {
                        string packageFullName = null;
                        // The package full name is only needed to resolve names given as
                        // ms-resource references.
                        RegistryKey schemasKey = Registry.CurrentUser.OpenSubKey(path + subKeyName + "\\Schemas\\", false);
                        if (schemasKey != null)
                        {
                            packageFullName = schemasKey.GetValue("PackageFullName") as string;
                        }

                        foreach (string subKeyValue in appKey.GetSubKeyNames())
                        {
                            // Only SplashScreen children whose names begin with the package key
                            // name are treated as apps of that package.
                            if (subKeyValue.StartsWith(subKeyName))
                            {
                                string appName = null;
                                // A cached name from _uapName skips the registry read and resource
                                // resolution below.
                                if (!_uapName.TryGetValue(subKeyValue, out appName))
                                {

                                    // Entries without an AppName value are skipped.
                                    string rawName = appKey.OpenSubKey(subKeyValue).GetValue("AppName") as string;
                                    if (string.IsNullOrEmpty(rawName))
                                    {
                                        continue;
                                    }

                                    // Names starting with "@" are already indirect strings and are
                                    // resolved as given. If resolution fails, appName stays null
                                    // and the entry is not added.
                                    if (rawName.StartsWith("@"))
                                    {
                                        NativeHelper.TryLoadIndirectString(rawName, out appName);
                                    }
                                    else if (rawName.StartsWith("ms-resource"))
                                    {
                                        if (!string.IsNullOrEmpty(packageFullName))
                                        {
                                            // Builds an indirect string of the form
                                            // "@{package?resource}". For package "P" and name
                                            // "ms-resource:N" that gives "@{P?ms-resource:N}".
                                            NativeHelper.TryLoadIndirectString(string.Format("@{{{0}?{1}}}", packageFullName, rawName), out appName);
                                        }
                                        else
                                        {
                                            //没有 Schemas\PackageFullName 的 应用
                                            string rawImagePath = appKey.OpenSubKey(subKeyValue).GetValue("Image") as string;
                                            // Without a package full name the package is taken
                                            // from the Image value, so entries with no Image are
                                            // skipped.
                                            if (string.IsNullOrEmpty(rawImagePath))
                                            {
                                                continue;
                                            }
                                            //@{Microsoft.SkypeApp_14.55.131.0_neutral_~_kzf8qxf38zg5c?ms-resource://Microsoft.SkypeApp/Files/Assets/StoreLogo.png}
                                            if (rawImagePath.StartsWith("@") && rawImagePath.Contains("ms-resource"))
                                            {
                                                // Locates the package prefix inside the Image
                                                // string.
                                                int pos0 = rawImagePath.IndexOf("@{");
                                                int pos1 = rawImagePath.IndexOf("ms-resource");
                                                if (pos0 >= 0 && pos1 > pos0)
                                                {
                                                    string pkgName = rawImagePath.Substring(pos0, pos1);
                                                    NativeHelper.TryLoadIndirectString(string.Format("{0}{1}}}", pkgName, rawName), out appName);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Plain names are used as is.
                                        appName = rawName;
                                    }
                                }

                                // The SplashScreen subkey name becomes FullName and is later
                                // passed to ActivateApplication. An app already collected under
                                // the same id, ignoring case, is not added again.
                                if (appName != null && !_allLocalApps.Any(v => subKeyValue.Equals(v.FullName, StringComparison.OrdinalIgnoreCase)))
                                {
                                    _allLocalApps.Add(new LocalAppItem(AppType.UniversalApp)
                                    {
                                        Name = appName,
                                        FullName = subKeyValue,
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SearchUniversalApp", ex.Message);
            }
        }

        /// <summary>
        /// Walks at most three levels: entries in the folder, entries in its subfolders, and files
        /// in the folders one level below those. Deeper folders are ignored. Exceptions are not
        /// caught here and propagate to InitialDataTable.
        /// </summary>
        private void SearchLnkInFolder(string fullpath)
        {
            DirectoryInfo folder = new DirectoryInfo(fullpath);
            foreach (var e in folder.GetFileSystemInfos())
            {
                // Files are recognised by the Archive attribute, not by extension, so any archived
                // file at these levels is added.
                if ((e.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                {
                    AddStartupApp(e);
                }
                else if ((e.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    DirectoryInfo subfolder = new DirectoryInfo(e.FullName);

                    foreach (var item in subfolder.GetFileSystemInfos())
                    {
                        if ((item.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                        {
                            AddStartupApp(item);
                        }
                        else if ((item.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            DirectoryInfo subfolder2 = new DirectoryInfo(item.FullName);
                            // At the third level only files are listed, so folders there are not
                            // descended into.
                            var fileInfos2 = subfolder2.GetFiles();
                            foreach (var item2 in fileInfos2)
                            {
                                if ((item2.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                                {
                                    AddStartupApp(item2);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans only the top level of the user's desktop folder. AddDesktopApp keeps only .lnk
        /// files.
        /// </summary>
        private void SearchLnkInDesktop()
        {
            DirectoryInfo folder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            foreach (var e in folder.GetFiles())
            {
                if ((e.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                {
                    AddDesktopApp(e);
                }
            }
        }

        /// <summary>
        /// Same as SearchLnkInDesktop for the all-users desktop folder.
        /// </summary>
        private void SearchLnkInPublicDesktop()
        {
            DirectoryInfo folder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory));
            foreach (var e in folder.GetFiles())
            {
                if ((e.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                {
                    AddDesktopApp(e);
                }
            }
        }

        /// <summary>
        /// Adds a Start-menu entry unless its name begins with an uninstall prefix or its path is
        /// already listed. Name keeps the extension, which AddLocalAppToDataTable strips later.
        /// </summary>
        private bool AddStartupApp(FileSystemInfo info)
        {
            if (info.Name.StartsWith("Uninstall") || info.Name.StartsWith("卸载"))
            {
                return false;
            }

            // Case-insensitive path comparison against every collected item, packaged apps
            // included. This keeps refreshes from duplicating entries.
            foreach (var v in _allLocalApps)
            {
                if (v.FullName.Equals(info.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            LocalAppItem item = new LocalAppItem(AppType.DesktopApp);
            item.Name = info.Name;
            item.FullName = info.FullName;
            // The creation and last-write times are copied into the item.
            item.CreationTime = info.CreationTime;
            item.LastWriteTime = info.LastWriteTime;
            _allLocalApps.Add(item);

            return true;
        }

        /// <summary>
        /// Desktop variant of AddStartupApp that also requires the exact lower-case ".lnk"
        /// extension. Other desktop files are ignored.
        /// </summary>
        private bool AddDesktopApp(FileSystemInfo info)
        {
            if (info.Name.StartsWith("Uninstall") || info.Name.StartsWith("卸载"))
            {
                return false;
            }

            if (info.Extension != ".lnk")
            {
                return false;
            }

            foreach (var v in _allLocalApps)
            {
                if (v.FullName.Equals(info.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            LocalAppItem item = new LocalAppItem(AppType.DesktopApp);
            item.Name = info.Name;
            item.FullName = info.FullName;
            item.CreationTime = info.CreationTime;
            item.LastWriteTime = info.LastWriteTime;
            _allLocalApps.Add(item);

            return true;
        }
        #endregion
    }
}
