/*
 * Finds installed programs and removes them. For a spoken name, it reads the 64-bit and 32-bit
 * registry uninstall entries and the per-user packaged-app data, then matches the name against
 * each entry's lowercased pinyin. Uninstall then runs the entry's uninstall command or removes the
 * package. Each lookup re-reads the registry and builds new lists, so nothing is cached between
 * calls. ConvertChineseToPinyin gives both the search name and the stored names the same form;
 * matching works only because of this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Evritra.Voice.DataModels;
using Evritra.Voice.Common;
using System.IO;
using System.Windows;

namespace Evritra.Voice.ActionEngine.WindowManagement
{
    public class UninstallAppManager
    {
        /// <summary>
        /// Passed as the class tag in every Logger call in this class.
        /// </summary>
        private static string ClassName = typeof(UninstallAppManager).Name;

        /// <summary>
        /// Both paths are opened under HKEY_LOCAL_MACHINE, each through the registry view its
        /// caller chooses.
        /// </summary>
        private const string UNINSTALL_64 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string UNINSTALL_32 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        #region Singleton
        private UninstallAppManager()
        {
        }

        private static UninstallAppManager _sInstance = null;
        private static object _sLock = new object();
        /// <summary>
        /// Double-checked lock: the outer null test skips locking once the instance exists, and the
        /// inner test stops two threads that both saw null from each creating one.
        /// </summary>
        public static UninstallAppManager Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new UninstallAppManager();
                        }
                    }
                }
                return _sInstance;
            }
        }
        #endregion

        /// <summary>
        /// Static, so callers do not need Instance. Returns false for a null item, for a missing
        /// command or package name, and for any AppType other than Desktop and UWP, which falls to
        /// the default branch with result still false.
        /// </summary>
        public static bool Uninstall(UninstallAppItem item)
        {
            // Uses item?.Type because this log runs before the null check.
            Logger.Instance.Info(ClassName, "Uninstall", "Begin, AppType={0}", item?.Type);

            bool result = false;
            if (item == null)
            {
                Logger.Instance.Error(ClassName, "Uninstall", "End, item is null");
                return false;
            }

            switch (item.Type)
            {
                case AppType.Desktop:
                    Logger.Instance.Info(ClassName, "Uninstall", "Begin DisplayName={0}, UninstallString={1}", item.DisplayName, item.UninstallString);

                    // Desktop entries are uninstalled only through their registry UninstallString;
                    // without it there is nothing to run.
                    if (string.IsNullOrEmpty(item.UninstallString))
                    {
                        Logger.Instance.Error(ClassName, "Uninstall", "End, UninstallString is null");
                        return false;
                    }
                    //EXE   // string: "C:\Program Files (x86)\Foxit Software\Foxit PhantomPDF\unins000.exe"
                    //MSI   // string: "MsiExec.exe /X{378083E3-F388-454E-A302-8BEAF91C838A}"
                    result = NativeHelper.UninstallDesktopApp(item.UninstallString);

                    Logger.Instance.Info(ClassName, "Uninstall", "DisplayName={0}, result={1}, UninstallString={2}", item.DisplayName, result, item.UninstallString);
                    break;
                case AppType.UWP:
                    Logger.Instance.Info(ClassName, "Uninstall", "Begin ActualAppName={0}, PackageFullName={1}", item.ActualAppName, item.PackageFullName);

                    // Packaged apps are removed by full package name, which GetAppInfos_UWP reads
                    // from the Schemas key or takes from the Image value.
                    if (string.IsNullOrEmpty(item.PackageFullName))
                    {
                        Logger.Instance.Error(ClassName, "Uninstall", "End, PackageFullName is null");
                        return false;
                    }
                    result = NativeHelper.UninstallUWP(item.PackageFullName);

                    Logger.Instance.Info(ClassName, "Uninstall", "ActualAppName={0}, result={1}, PackageFullName={2}", item.ActualAppName, result, item.PackageFullName);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the first match, searching the 64-bit list, then the 32-bit list, then packaged
        /// apps, so a 64-bit entry wins over a 32-bit entry with the same name. longname is logged
        /// and not otherwise used. Any exception during reading or matching is logged and gives
        /// null.
        /// </summary>
        public UninstallAppItem GetUninstallAppItem(string shortname, string longname = null)
        {
            Logger.Instance.Info(ClassName, "GetUninstallAppItem", "Begin, shortname is {0}, longname is {1}", shortname, longname);

            UninstallAppItem item = null;
            try
            {
                List<UninstallAppItem> lstAppDesktop64 = GetAppInfos_Desktop64();
                List<UninstallAppItem> lstAppDesktop32 = GetAppInfos_Desktop32();
                List<UninstallAppItem> lstAppUWP = GetAppInfos_UWP();

                if (!string.IsNullOrEmpty(shortname))
                {
                    // The search name is turned into lowercased pinyin so it compares in the same
                    // form as DisplayNamePinyin on every entry.
                    shortname = ConvertChineseToPinyin(shortname).ToLower();
                }

                item = FindAppItem(shortname, lstAppDesktop64);

                // FindAppItem returns null for a null list, so a failed packaged-app read just
                // falls through.
                if (item == null)
                    item = FindAppItem(shortname, lstAppDesktop32);

                if (item == null)
                    item = FindAppItem(shortname, lstAppUWP);

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetUninstallAppItem", "End, error occur, exception is {0}", ex.Message);
                item = null;
            }
            Logger.Instance.Info(ClassName, "GetUninstallAppItem", "End");
            return item;
        }

        /// <summary>
        /// Unlike GetUninstallAppItem, this pools all three sources and returns every match, then
        /// removes duplicates. A null or empty shortname leaves the result null.
        /// </summary>
        public List<UninstallAppItem> GetAllUninstallAppItem(string shortname)
        {
            Logger.Instance.Info(ClassName, "GetAllUninstallAppItem", "Begin, shortname is {0}", shortname);

            List<UninstallAppItem> allMatchedAppItem = null;
            try
            {
                List<UninstallAppItem> lstAppDesktop64 = GetAppInfos_Desktop64();
                List<UninstallAppItem> lstAppDesktop32 = GetAppInfos_Desktop32();
                List<UninstallAppItem> lstAppUWP = GetAppInfos_UWP();

                if (!string.IsNullOrEmpty(shortname))
                {
                    shortname = ConvertChineseToPinyin(shortname).ToLower();
                }

                List<UninstallAppItem> lst = new List<UninstallAppItem>();
                // GetAppInfos_UWP returns null when its registry key is missing, so each list is
                // checked before AddRange.
                if (lstAppDesktop64 != null)
                    lst.AddRange(lstAppDesktop64);
                if (lstAppDesktop32 != null)
                    lst.AddRange(lstAppDesktop32);
                if (lstAppUWP != null)
                    lst.AddRange(lstAppUWP);

                // Find matched item
                allMatchedAppItem = FindAllAppItem(shortname, lst);

                //Distinct item by DisplayNamePinyin
                allMatchedAppItem = allMatchedAppItem.Where((x, i) => allMatchedAppItem.FindIndex(z => z.DisplayNamePinyin == x.DisplayNamePinyin) == i).ToList();

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetAllUninstallAppItem", "End, error occur, exception is {0}", ex.Message);
            }

            Logger.Instance.Info(ClassName, "GetAllUninstallAppItem", "End");
            return allMatchedAppItem;
        }

        /// <summary>
        /// Builds one item per splash-screen subkey whose name can be resolved. The packaged-app
        /// data is read from HKEY_CURRENT_USER, so only the current user's entries are found.
        /// Returns null if the root key is missing; if an exception is thrown partway, it returns
        /// the items gathered so far.
        /// </summary>
        private List<UninstallAppItem> GetAppInfos_UWP()
        {
            Logger.Instance.Info(ClassName, "GetAppInfos_UWP", "Begin");

            List<UninstallAppItem> lstInfo = new List<UninstallAppItem>();
            try
            {
                string winPath = @"SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\SystemAppData\";
                RegistryKey key = Registry.CurrentUser.OpenSubKey(winPath, false);
                if (key == null)
                {
                    Logger.Instance.Error(ClassName, "GetAppInfos_UWP", "can't open registry");
                    return null;
                }
                string[] appNameList = key.GetSubKeyNames();

                foreach (var packageFamilyName in appNameList)
                {
                    // Copies the loop variable; the item built below stores this copy as
                    // PackageFamilyName.
                    string tmpPackageFamilyName = packageFamilyName;

                    RegistryKey splashScreenkey = Registry.CurrentUser.OpenSubKey(winPath + packageFamilyName + "\\SplashScreen\\", false);
                    // Only families with a SplashScreen key give entries; their subkeys hold the
                    // display name, color and image.
                    if (splashScreenkey != null)
                    {
                        // Declared once per family, so a value set from the Image string further
                        // down is reused by later subkeys of the same family.
                        string PackageFullName = null;

                        RegistryKey schemaskey = Registry.CurrentUser.OpenSubKey(winPath + packageFamilyName + "\\Schemas\\", false);
                        if (schemaskey != null)
                        {
                            PackageFullName = schemaskey.GetValue("PackageFullName") as string;
                        }

                        string[] subKeyNames = splashScreenkey.GetSubKeyNames();
                        foreach (var item in subKeyNames)
                        {
                            // Only subkeys named with this family's prefix are read.
                            if (item.StartsWith(packageFamilyName))
                            {
                                string tmp_actual_appname = null;
                                string tmp_actual_image = null;
                                // Values that are missing or not strings come back null through
                                // the as cast.
                                string appName = splashScreenkey.OpenSubKey(item).GetValue("AppName") as string;
                                string backgroundColor = splashScreenkey.OpenSubKey(item).GetValue("BackgroundColor") as string;
                                string image = splashScreenkey.OpenSubKey(item).GetValue("Image") as string;

                                if (!string.IsNullOrEmpty(appName))
                                {
                                    // A leading "@" marks an indirect resource string, which is
                                    // resolved whole.
                                    if (appName.StartsWith("@"))
                                    {
                                        NativeHelper.TryLoadIndirectString(appName, out tmp_actual_appname);
                                    }
                                    else if (appName.StartsWith("ms-resource"))
                                    {
                                        // Wraps the reference with the package name. Example:
                                        // PackageFullName "P" and appName "ms-resource:Name" give
                                        // "@{P?ms-resource:Name}".
                                        if (!string.IsNullOrEmpty(PackageFullName)) //HKEY_CURRENT_USER\SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\SystemAppData\Microsoft.Windows.Cortana_cw5n1h2txyewy\Schemas
                                            NativeHelper.TryLoadIndirectString(string.Format("@{{{0}?{1}}}", PackageFullName, appName), out tmp_actual_appname);
                                        else if (!string.IsNullOrEmpty(image))
                                        {
                                            // With no PackageFullName, the package prefix is
                                            // borrowed from the Image value, which has the same
                                            // "@{package?ms-resource..." form.
                                            if (image.StartsWith("@") && image.Contains("ms-resource")) //like @{Microsoft.Windows.Cortana_cw5n1h2txyewy?ms-resource://Microsoft.Windows.Cortana/resources/StarterPinDisplayName}
                                            {
                                                const string ATMARK = "@{";
                                                const string MSRESOURCE = "ms-resource";
                                                int start = image.IndexOf(ATMARK);
                                                int end = image.IndexOf(MSRESOURCE);

                                                if (start >= 0 && end > start)
                                                {
                                                    // When the Image starts with "@{", start is 0, and
                                                    // this keeps everything before "ms-resource", e.g.
                                                    // "@{P?". Appending appName and "}" gives
                                                    // "@{P?ms-resource:Name}".
                                                    string mskey = image.Substring(start, end);
                                                    NativeHelper.TryLoadIndirectString($"{mskey}{appName}}}", out tmp_actual_appname);

                                                    //Get the PackageFullName
                                                    PackageFullName = image.Substring(ATMARK.Length, end - ATMARK.Length - 1); //like Microsoft.Windows.Cortana_cw5n1h2txyewy
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Plain names are used unchanged.
                                        tmp_actual_appname = appName;
                                    }

                                    //like @{data?ms-resource://Name/Logo}, most about UWP app, like WeChat/Dolby/Evritra Vantage...
                                    if (!string.IsNullOrEmpty(image) && image.StartsWith("@") && image.Contains("ms-resource"))
                                    {
                                        // Resolved separately from the name; tmp_actual_image
                                        // stays null when Image is not an "@...ms-resource"
                                        // reference.
                                        NativeHelper.TryLoadIndirectString(image, out tmp_actual_image);
                                    }

                                    // Entries whose name resolved to null are dropped, so they can
                                    // never be matched or uninstalled.
                                    if (tmp_actual_appname != null)
                                    {
                                        UninstallAppItem appitem = new UninstallAppItem
                                        {
                                            Type = AppType.UWP,
                                            PackageFamilyName = tmpPackageFamilyName,
                                            PackageFullName = PackageFullName,

                                            AppName = appName,
                                            BackgroundColor = backgroundColor,
                                            Image = image,

                                            ActualAppName = tmp_actual_appname,
                                            ActualImage = tmp_actual_image,
                                            DisplayNamePinyin = ConvertChineseToPinyin(tmp_actual_appname)?.ToLower()
                                        };
                                        lstInfo.Add(appitem);
                                    }

                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetAppInfos_UWP", ex.Message);
            }

            Logger.Instance.Info(ClassName, "GetAppInfos_UWP", "End");
            return lstInfo;
        }

        /// <summary>
        /// Opens HKEY_LOCAL_MACHINE in the 64-bit view, so the result does not depend on the
        /// bitness of the running process.
        /// </summary>
        private List<UninstallAppItem> GetAppInfos_Desktop64()
        {
            Logger.Instance.Info(ClassName, "GetAppInfos_Desktop64", "Get Uninstall information from Registry(64)");
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            return GetAppInfos_Desktop(UNINSTALL_64, localKey);
        }

        private List<UninstallAppItem> GetAppInfos_Desktop32()
        {
            Logger.Instance.Info(ClassName, "GetAppInfos_Desktop32", "Get Uninstall information from Registry(32)");
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            return GetAppInfos_Desktop(UNINSTALL_32, localKey);
        }

        /// <summary>
        /// Reads each subkey of the given uninstall path and keeps only entries that have both
        /// DisplayName and UninstallString. Returns an empty list, never null, when the path is
        /// missing or reading fails; after a failure partway, the items read so far are kept.
        /// </summary>
        private List<UninstallAppItem> GetAppInfos_Desktop(string registryKey, RegistryKey localKey)
        {
            Logger.Instance.Info(ClassName, "GetAppInfos_Desktop", "Begin, registryKey is {0}", registryKey);

            List<UninstallAppItem> lstAppInfo = new List<UninstallAppItem>();
            try
            {
                RegistryKey key = localKey.OpenSubKey(registryKey);
                if (key == null)
                {
                    Logger.Instance.Error(ClassName, "GetAppInfos_Desktop", "End, registryKey is null");
                    return lstAppInfo;
                }
                string[] names = key.GetSubKeyNames();
                //这里遍历所有的子项  
                for (int i = 0; i <= names.Length - 1; i++)
                {
                    // Path.Combine joins with a backslash, which gives a subkey path relative to
                    // localKey.
                    string path = Path.Combine(registryKey, names[i]);
                    RegistryKey subkey = localKey.OpenSubKey(path);
                    if (subkey != null)
                    {
                        UninstallAppItem appItem = new UninstallAppItem
                        {
                            Type = AppType.Desktop,

                            DisplayName = subkey.GetValue("DisplayName") as string,
                            DisplayVersion = subkey.GetValue("DisplayVersion") as string,
                            Publisher = subkey.GetValue("Publisher") as string,
                            Version = subkey.GetValue("Version") as string,
                            InstallLocation = subkey.GetValue("InstallLocation") as string,
                            UninstallString = subkey.GetValue("UninstallString") as string
                        };

                        if (!string.IsNullOrEmpty(appItem.DisplayName) && !string.IsNullOrEmpty(appItem.UninstallString))    // Without DisplayName/UninstallString entry is userless        // Some app has multi-lang DisplayName
                        {
                            // Multi-lang DisplayName: like WPS Office -> { WPS Office traditional chinese, WPS Wps 2012 interactive, WPS Presentation 2012 interactive, WPS Spreadsheets 2012 interactive}
                            List<string> mappedName = AppNameConverter.Instance.GetWin32NameDictionary().Where(dic => appItem.DisplayName.Contains(dic.Value)).Select(dic => dic.Key).ToList();
                            if (mappedName.Count > 0)
                            {
                                foreach (string nameTmp in mappedName)
                                {
                                    string pinyin = ConvertChineseToPinyin(nameTmp)?.ToLower();
                                    UninstallAppItem item = new UninstallAppItem
                                    {
                                        Type = AppType.Desktop,

                                        DisplayName = appItem.DisplayName,
                                        DisplayVersion = appItem.DisplayVersion,
                                        Publisher = appItem.Publisher,
                                        Version = appItem.Version,
                                        InstallLocation = appItem.InstallLocation,
                                        UninstallString = appItem.UninstallString,

                                        DisplayNamePinyin = pinyin
                                    };
                                    lstAppInfo.Add(item);
                                }
                            }
                            else
                            {
                                // With no mapping, the registry DisplayName itself becomes the
                                // searchable name.
                                appItem.DisplayNamePinyin = ConvertChineseToPinyin(appItem.DisplayName)?.ToLower();
                                lstAppInfo.Add(appItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetAppInfos_Desktop", "End, error occur, exception is {0}", ex.Message);
                return lstAppInfo;
            }

            Logger.Instance.Info(ClassName, "GetAppInfos_Desktop", "End, Uninstall app count is {0}", lstAppInfo.Count);
            return lstAppInfo;
        }


        /// <summary>
        /// Returns "" instead of throwing when conversion fails, so a failed name simply matches
        /// nothing by equality.
        /// </summary>
        public string ConvertChineseToPinyin(string text)
        {
            string strResult = "";
            try
            {
                strResult = PinyinConverter.GetPinyin(text);
            }
            catch (Exception ex)
            {
                strResult = "";
                Logger.Instance.Error(ClassName,"ConvertChineseToPinyin", "ConvertChineseToPinyin is failed, error message is {0}.", ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// Tries three match levels in order and returns at the first level that finds anything.
        /// First comes an exact case-insensitive match. Next comes an entry whose name is contained
        /// in shortname. Last comes an entry whose name contains shortname. Example: for shortname
        /// "winzip7z", an entry named "winzip" is found at the second level before any entry with a
        /// longer name.
        /// </summary>
        private UninstallAppItem FindAppItem(string shortname, List<UninstallAppItem> list)
        {
            if (string.IsNullOrEmpty(shortname) || list == null)
                return null;

            UninstallAppItem item = null;

            //If name equal then quit  case insensitivity
            item = list.FirstOrDefault(x => shortname.Equals(x.DisplayNamePinyin, StringComparison.OrdinalIgnoreCase));
            if (item != null)
                return item;

            //If name include shortname then quit, such as Winzip and Winzip7z
            item = list.FirstOrDefault(x => !string.IsNullOrEmpty(x.DisplayNamePinyin) && shortname.Contains(x.DisplayNamePinyin));
            if (item != null)
                return item;

            item = list.FirstOrDefault(x => x.DisplayNamePinyin.Contains(shortname));
            if (item != null)
                return item;

            return null;
        }

        /// <summary>
        /// Uses the same three tests as FindAppItem, all at once, and keeps list order. Returns
        /// null rather than an empty list when shortname is null or empty.
        /// </summary>
        private List<UninstallAppItem> FindAllAppItem(string shortname, List<UninstallAppItem> list)
        {
            if (string.IsNullOrEmpty(shortname) || list == null)
                return null;

            return list.FindAll(item => shortname.Equals(item.DisplayNamePinyin, StringComparison.OrdinalIgnoreCase) 
                ||(!string.IsNullOrEmpty(item.DisplayNamePinyin) && shortname.Contains(item.DisplayNamePinyin))
                || item.DisplayNamePinyin.Contains(shortname)
                );
        }
    }
}
