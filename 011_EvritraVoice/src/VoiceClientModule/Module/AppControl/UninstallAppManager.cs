/*
 * Builds a catalogue of installed applications from the registry and matches a name against it by
 * pinyin. Win32 entries come from the Uninstall keys of the 64-bit and 32-bit machine registry
 * views. UWP entries come from the current user's AppModel SystemAppData keys. Each entry gets a
 * lowercased pinyin key in DisplayNamePinyin. GetUninstallAppItem and GetAllUninstallAppItem
 * re-read all three sources on every call, convert the query to the same pinyin form and search
 * with the same three-tier text match. The static Uninstall then passes a chosen item to
 * NativeHelper according to its AppType.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Common.AppControl;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evritra.Voice.VoiceClientModule.Module.AppControl
{
    internal class UninstallAppManager
    {
        /// <summary>
        /// Holds the lazily created single instance; Instance guards its creation with _sLock.
        /// </summary>
        private static UninstallAppManager _sInstance;
        /// <summary>
        /// The class name is passed to every Logger call as the source tag.
        /// </summary>
        private static string ClassName = typeof(UninstallAppManager).Name;
        private static object _sLock = new object();

        /// <summary>
        /// Both paths are relative to LocalMachine, and each is opened under the registry view
        /// chosen in GetAppInfos_Desktop64 or GetAppInfos_Desktop32.
        /// </summary>
        private const string UNINSTALL_64 = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string UNINSTALL_32 = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        /// <summary>
        /// The constructor is private, so the only way to get an instance is the Instance property.
        /// </summary>
        private UninstallAppManager()
        {

        }

        public static UninstallAppManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // creating an instance.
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

        /// <summary>
        /// For Desktop items it returns NativeHelper's result for the UninstallString, and for UWP
        /// items the result for the PackageFullName. It returns false for a null item, for an empty
        /// identifier of the item's type, and for any other AppType. The method is static, so it
        /// needs no instance.
        /// </summary>
        public static bool Uninstall(UninstallAppItem item)
        {
            // The null-conditional operator makes the logged value null instead of throwing when
            // item is null, which is why this log can run before the null check.
            Logger.Instance.Info(ClassName, "Uninstall", "Begin, AppType={0}", item?.Type.ToString());

            bool result = false;
            if (item == null)
            {
                Logger.Instance.Error(ClassName, "Uninstall", "End, item is null");
                return result;
            }

            switch (item.Type)
            {
                case AppType.Desktop:
                    {
                        Logger.Instance.Info(ClassName, "Uninstall", "Begin DisplayName={0}, UninstallString={1}", item.DisplayName, item.UninstallString);
                        if (string.IsNullOrEmpty(item.UninstallString))
                        {
                            Logger.Instance.Error(ClassName, "Uninstall", "End, UninstallString is null");
                            return false;
                        }
                        result = NativeHelper.UninstallDesktopApp(item.UninstallString);
                        Logger.Instance.Info(ClassName, "Uninstall", "DisplayName={0}, result={1}, UninstallString={2}", item.DisplayName, result, item.UninstallString);
                    }
                    break;
                case AppType.UWP:
                    {
                        Logger.Instance.Info(ClassName, "Uninstall", "Begin ActualAppName={0}, PackageFullName={1}", item.ActualAppName, item.PackageFullName);
                        if (string.IsNullOrEmpty(item.PackageFullName))
                        {
                            Logger.Instance.Error(ClassName, "Uninstall", "End, PackageFullName is null");
                            return false;
                        }
                        result = NativeHelper.UninstallUWP(item.PackageFullName);
                        Logger.Instance.Info(ClassName, "Uninstall", "ActualAppName={0}, result={1}, PackageFullName={2}", item.ActualAppName, result, item.PackageFullName);
                    }
                    break;
                // Any other app type leaves result false.
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the first match, or null when shortname is null or empty, nothing matches, or
        /// reading the registry throws; longname is only logged. Sources are searched in the order
        /// 64-bit, 32-bit, UWP, and FindAppItem applies its tiers within each one. So a partial
        /// match in an earlier source wins over an exact match in a later one.
        /// </summary>
        public UninstallAppItem GetUninstallAppItem(string shortname, string longname = null)
        {
            Logger.Instance.Info(ClassName, "GetUninstallAppItem", "Begin, shortname is {0}, longname is {1}", shortname, longname);

            UninstallAppItem matchedAppItem = null;
            try
            {
                // All three sources are read on every call, even when the first one holds the
                // match. GetAppInfos_UWP can return null, which FindAppItem treats as no match.
                List<UninstallAppItem> appinfos_desktop64 = GetAppInfos_Desktop64();
                List<UninstallAppItem> appinfos_desktop32 = GetAppInfos_Desktop32();
                List<UninstallAppItem> appinfos_uwp = GetAppInfos_UWP();

                if (!string.IsNullOrEmpty(shortname))
                {
                    // Stored keys are lowercased pinyin, so the query is converted to the same
                    // form before comparing.
                    shortname = ConvertChineseToPinyin(shortname).ToLower();
                }

                matchedAppItem = FindAppItem(shortname, appinfos_desktop64);
                if (matchedAppItem == null)
                {
                    matchedAppItem = FindAppItem(shortname, appinfos_desktop32);
                    if (matchedAppItem == null)
                    {
                        matchedAppItem = FindAppItem(shortname, appinfos_uwp);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetUninstallAppItem", "End, error occur, exception is {0}", ex.Message);
                matchedAppItem = null;
            }

            Logger.Instance.Info(ClassName, "GetUninstallAppItem", "End");
            return matchedAppItem;
        }

        /// <summary>
        /// Returns every matching item across all sources, keeping one item per pinyin key. It
        /// returns null when shortname is null or empty, or when any step throws.
        /// </summary>
        public List<UninstallAppItem> GetAllUninstallAppItem(string shortname, string longname = null)
        {
            Logger.Instance.Info(ClassName, "GetAllUninstallAppItem", "Begin, shortname is {0}, longname is {1}", shortname, longname);

            List<UninstallAppItem> allMatchedAppItem = null;
            try
            {
                List<UninstallAppItem> appinfos_desktop64 = GetAppInfos_Desktop64();
                List<UninstallAppItem> appinfos_desktop32 = GetAppInfos_Desktop32();
                List<UninstallAppItem> appinfos_uwp = GetAppInfos_UWP();


                if (!string.IsNullOrEmpty(shortname))
                {
                    shortname = ConvertChineseToPinyin(shortname).ToLower();
                }

                // The sources are joined in the order 64-bit, 32-bit, UWP, and null lists are
                // skipped. This order decides which duplicate survives the dedup below.
                List<UninstallAppItem> allAppList = new List<UninstallAppItem>();
                if (appinfos_desktop64 != null)
                {
                    allAppList.AddRange(appinfos_desktop64);
                }

                if (appinfos_desktop32 != null)
                {
                    allAppList.AddRange(appinfos_desktop32);
                }

                if (appinfos_uwp != null)
                {
                    allAppList.AddRange(appinfos_uwp);
                }

                allMatchedAppItem = FindAllAppItem(shortname, allAppList);
                // Keeps an item only if it is the first with its DisplayNamePinyin. For matches [A
                // "abc", B "xy", C "abc"], FindIndex for C returns 0, not 2, so the result is [A,
                // B]. ToList runs before the assignment, so the lambda still sees the unfiltered
                // list.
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
        /// Reads the current user's UWP apps: each subkey of SystemAppData is a package family, and
        /// a family that has a SplashScreen subkey lists its apps there. The display name is
        /// resolved from AppName, which may be an indirect '@' string, an 'ms-resource' reference
        /// or plain text. Only apps whose name resolves are kept. Returns null if the root key is
        /// missing, or the apps gathered so far if an exception occurs.
        /// </summary>
        private List<UninstallAppItem> GetAppInfos_UWP()
        {
            Logger.Instance.Info(ClassName, "GetAppInfos_UWP", "Begin");
            List<UninstallAppItem> applist = new List<UninstallAppItem>();

            try
            {
                string regPath_SystemAppData = "SOFTWARE\\Classes\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\SystemAppData\\";
                RegistryKey regPath_SystemAppData_App = Registry.CurrentUser.OpenSubKey(regPath_SystemAppData, false);
                if (regPath_SystemAppData_App == null)
                {
                    Logger.Instance.Error(ClassName, "GetAppInfos_UWP", "can't open registry");
                    // Unlike the desktop readers, this returns null rather than an empty list, so
                    // callers must null-check it.
                    return null;
                }

                foreach (string packageFamilyName in regPath_SystemAppData_App.GetSubKeyNames())
                {
                    string packageFamilyName_App = packageFamilyName;
                    RegistryKey regKey_SplashScreen = Registry.CurrentUser.OpenSubKey($"{regPath_SystemAppData}{packageFamilyName}\\SplashScreen\\", false);
                    if (regKey_SplashScreen != null)
                    {
                        // This is declared once per family, not per app. After the fallback below
                        // derives it from an Image value, later apps of the same family take the
                        // direct ms-resource branch.
                        string packageFullName = null;
                        RegistryKey regKey_SystemAppData_Id = Registry.CurrentUser.OpenSubKey($"{regPath_SystemAppData}{packageFamilyName}\\Schemas\\", false);
                        if (regKey_SystemAppData_Id != null)
                        {
                            packageFullName = regKey_SystemAppData_Id.GetValue("PackageFullName") as string;
                        }

                        foreach (string appId in regKey_SplashScreen.GetSubKeyNames())
                        {
                            // Only SplashScreen subkeys whose names start with the family name are
                            // treated as app entries.
                            if (appId.StartsWith(packageFamilyName))
                            {
                                string actualAppName = null;
                                string actualImage = null;
                                string appName = regKey_SplashScreen.OpenSubKey(appId).GetValue("AppName") as string;
                                string backgroundColor = regKey_SplashScreen.OpenSubKey(appId).GetValue("BackgroundColor") as string;
                                string image = regKey_SplashScreen.OpenSubKey(appId).GetValue("Image") as string;

                                if (!string.IsNullOrEmpty(appName))
                                {
                                    if (appName.StartsWith("@"))
                                    {
                                        // An '@'-prefixed value is already an indirect string, so
                                        // it is resolved as it stands.
                                        NativeHelper.TryLoadIndirectString(appName, ref actualAppName);
                                    }
                                    else if (appName.StartsWith("ms-resource"))
                                    {
                                        if (!string.IsNullOrEmpty(packageFullName))
                                        {
                                            // Wraps the resource reference with the package name.
                                            // For full name "Pkg_1_x64__id" and AppName
                                            // "ms-resource:AppName", the result is
                                            // "@{Pkg_1_x64__id?ms-resource:AppName}"; the doubled
                                            // braces emit literal braces.
                                            NativeHelper.TryLoadIndirectString($"@{{{packageFullName}?{appName}}}", ref actualAppName);
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(image))
                                            {
                                                // When there is no PackageFullName, the package name
                                                // is taken from an Image value of the form
                                                // @{package?ms-resource...}.
                                                if (image.StartsWith("@") && image.Contains("ms-resource"))
                                                {
                                                    string start_tag = "@{";
                                                    string special_tag = "ms-resource";
                                                    int start_pos = image.IndexOf(start_tag);
                                                    int special_pos = image.IndexOf(special_tag);
                                                    if (start_pos >= 0 && special_pos > start_pos)
                                                    {
                                                        string perfix = image.Substring(start_pos, special_pos);
                                                        NativeHelper.TryLoadIndirectString($"{perfix}{appName}}}", ref actualAppName);
                                                        packageFullName = image.Substring(start_tag.Length, special_pos - start_tag.Length - 1);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        actualAppName = appName;
                                    }

                                    if (!string.IsNullOrEmpty(image))
                                    {
                                        // Only indirect resource images are resolved; any other
                                        // image leaves ActualImage null.
                                        if (image.StartsWith("@") && image.Contains("ms-resource"))
                                        {
                                            NativeHelper.TryLoadIndirectString(image, ref actualImage);
                                        }
                                    }

                                    // Apps whose name did not resolve are left out, so they can
                                    // never be matched.
                                    if (actualAppName != null)
                                    {
                                        // DisplayNamePinyin is the lowercased pinyin of the
                                        // resolved name, the key every search compares against.
                                        UninstallAppItem appItem = new UninstallAppItem
                                        {
                                            Type = AppType.UWP,
                                            PackageFamilyName = packageFamilyName_App,
                                            PackageFullName = packageFullName,
                                            AppName = appName,
                                            BackgroundColor = backgroundColor,
                                            Image = image,
                                            ActualAppName = actualAppName,
                                            ActualImage = actualImage,
                                            DisplayNamePinyin = ConvertChineseToPinyin(actualAppName)?.ToLower()
                                        };
                                        applist.Add(appItem);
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
            return applist;
        }
        /// <summary>
        /// Opening the hive with an explicit 64-bit view reads the 64-bit registry whatever the
        /// process's own bitness.
        /// </summary>
        private List<UninstallAppItem> GetAppInfos_Desktop64()
        {
            Logger.Instance.Info(ClassName, "GetAppInfos_Desktop64", "Get Uninstall information from Registry(64)");

            RegistryKey localKey_64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            return GetAppInfos_Desktop(UNINSTALL_64, localKey_64);
        }

        /// <summary>
        /// The explicit 32-bit view exposes the 32-bit application entries to this reader.
        /// </summary>
        private List<UninstallAppItem> GetAppInfos_Desktop32()
        {
            Logger.Instance.Info(ClassName, "GetAppInfos_Desktop32", "Get Uninstall information from Registry(32)");

            RegistryKey localKey_32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            return GetAppInfos_Desktop(UNINSTALL_32, localKey_32);
        }

        /// <summary>
        /// Reads the subkeys under registryKey and keeps only entries that have both DisplayName
        /// and UninstallString. Returns an empty list when the key is missing, or the entries
        /// gathered so far if reading throws.
        /// </summary>
        private List<UninstallAppItem> GetAppInfos_Desktop(string registryKey, RegistryKey localKey)
        {
            Logger.Instance.Info(ClassName, "GetAppInfos_Desktop", "Begin, registryKey is {0}", registryKey);

            List<UninstallAppItem> applist = new List<UninstallAppItem>();
            try
            {
                RegistryKey regKey = localKey.OpenSubKey(registryKey);
                if (regKey == null)
                {
                    Logger.Instance.Error(ClassName, "GetAppInfos_Desktop", "End, registryKey is null");
                    return applist;
                }

                string[] namesKeyName = regKey.GetSubKeyNames();
                for (int i = 0; i < namesKeyName.Length; i++)
                {
                    // Path.Combine joins with a backslash, which is also the registry separator,
                    // giving a full path that is opened from localKey.
                    string subKeyName = Path.Combine(registryKey, namesKeyName[i]);
                    RegistryKey regSubKey = localKey.OpenSubKey(subKeyName);
                    if (regSubKey != null)
                    {
                        UninstallAppItem appItem = new UninstallAppItem
                        {
                            Type = AppType.Desktop,
                            DisplayName = regSubKey.GetValue("DisplayName") as string,
                            DisplayVersion = regSubKey.GetValue("DisplayVersion") as string,
                            Publisher = regSubKey.GetValue("Publisher") as string,
                            Version = regSubKey.GetValue("Version") as string,
                            InstallLocation = regSubKey.GetValue("InstallLocation") as string,
                            UninstallString = regSubKey.GetValue("UninstallString") as string
                        };

                        if (!string.IsNullOrEmpty(appItem.DisplayName) && !string.IsNullOrEmpty(appItem.UninstallString))
                        {
                            // Collects the keys of AppNameConverter's Win32 dictionary whose
                            // values occur in DisplayName. For example, an entry mapping "X" to
                            // "Editor" matches DisplayName "Sample Editor Pro", so the item is
                            // keyed by the pinyin of "X" instead of the display name.
                            List<string> winAppNameList = AppNameConverter.Instance.GetWin32NameDictionary().Where(dic => appItem.DisplayName.Contains(dic.Value))
                                                                                                            .Select(dic => dic.Key).ToList();
                            if (winAppNameList.Count > 0)
                            {
                                // Adds one copy per matching dictionary key, all sharing the same
                                // uninstall data, so one program can be found under several names.
                                foreach (string winAppName in winAppNameList)
                                {
                                    string appNamePinyin = ConvertChineseToPinyin(winAppName)?.ToLower();
                                    UninstallAppItem appNameItem = new UninstallAppItem
                                    {
                                        Type = AppType.Desktop,
                                        DisplayName = appItem.DisplayName,
                                        DisplayVersion = appItem.DisplayVersion,
                                        Publisher = appItem.Publisher,
                                        Version = appItem.Version,
                                        InstallLocation = appItem.InstallLocation,
                                        UninstallString = appItem.UninstallString,
                                        DisplayNamePinyin = appNamePinyin
                                    };
                                    applist.Add(appNameItem);
                                }
                            }
                            else
                            {
                                // With no dictionary match, the key is the pinyin of DisplayName
                                // itself.
                                appItem.DisplayNamePinyin = ConvertChineseToPinyin(appItem.DisplayName)?.ToLower();
                                applist.Add(appItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetAppInfos_Desktop", "End, error occur, exception is {0}", ex.Message);
                return applist;
            }

            Logger.Instance.Info(ClassName, "GetAppInfos_Desktop", "End, Uninstall app count is {0}", applist.Count);
            return applist;
        }

        /// <summary>
        /// Returns an empty string instead of throwing when PinyinConverter fails, so one bad name
        /// does not stop a registry scan.
        /// </summary>
        public string ConvertChineseToPinyin(string text)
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
        /// Tries three tiers in order and returns the first item of the first tier that matches.
        /// The tiers are: key equals shortname ignoring case, shortname contains the key, key
        /// contains shortname. For keys ["abc", "abcd"], the query "abcx" hits "abc" in tier two
        /// and the query "ab" hits "abc" in tier three. A null or empty shortname or a null list
        /// gives null.
        /// </summary>
        private UninstallAppItem FindAppItem(string shortname, List<UninstallAppItem> list)
        {
            if (string.IsNullOrEmpty(shortname) || list == null)
            {
                return null;
            }

            UninstallAppItem matchedAppItem = null;
            matchedAppItem = list.FirstOrDefault(item => shortname.Equals(item.DisplayNamePinyin, StringComparison.OrdinalIgnoreCase));
            if (matchedAppItem != null)
            {
                return matchedAppItem;
            }

            // The empty-key guard is needed because every string contains "", so an entry with an
            // empty key would match any query.
            matchedAppItem = list.FirstOrDefault(item => item.DisplayNamePinyin != "" && shortname.Contains(item.DisplayNamePinyin));
            if (matchedAppItem != null)
            {
                return matchedAppItem;
            }

            matchedAppItem = list.FirstOrDefault(item => item.DisplayNamePinyin.Contains(shortname));
            if (matchedAppItem != null)
            {
                return matchedAppItem;
            }

            return null;
        }

        /// <summary>
        /// Returns all items that pass any of FindAppItem's three tests, in list order. It returns
        /// null for a null or empty shortname or a null list.
        /// </summary>
        private List<UninstallAppItem> FindAllAppItem(string shortname, List<UninstallAppItem> list)
        {
            if (string.IsNullOrEmpty(shortname) || list == null)
            {
                return null;
            }

            return list.FindAll(item => shortname.Equals(item.DisplayNamePinyin, StringComparison.OrdinalIgnoreCase) ||
                (item.DisplayNamePinyin != "" && shortname.Contains(item.DisplayNamePinyin)) ||
                item.DisplayNamePinyin.Contains(shortname));
        }
    }
}
