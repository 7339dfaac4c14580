/*
 * Handles the voice client's application actions: opening, closing and uninstalling apps, and
 * opening an app's most recent file. ExecuteResponse compares the action name case-insensitively
 * and hands it to one method per action, and each returns a SkillModuleResult with a spoken
 * response and a success or failure status. App names come from the request's properties and are
 * resolved through the AppCataloger singleton. When a name matches several apps, the candidates
 * are stored in the shared EntityValues under "AmbiguousApplicationList" and a choice widget is
 * requested, so the user's later pick comes back as a UIInput_QUATAVIK action and is routed into
 * launching again. Uninstalling checks candidates from UninstallAppManager in turn, then either
 * hands a UWP item to the caller or starts the Win32 uninstaller on a background task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Voice.ActionEngine;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.ActionEngine.FileSystem;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using Native = Evritra.Voice.ActionEngine.Native;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    internal class ApplicationModule : ClientSkillModule
    {
        private protected const string ClassName = nameof(ApplicationModule);

        /// <summary>
        /// Key used to find the app names in dccsData.Properties, compared with ordinal,
        /// case-sensitive ==. It is virtual, so a derived module can read a different property
        /// through the same lookup code.
        /// </summary>
        private protected virtual string PropertyName => PropertyNames.Application;
        public override string ModuleName => "Application";

        /// <summary>
        /// No response is prepared here. ExecuteResponse builds the whole result for every action.
        /// </summary>
        protected override void CreateResponse(DCCSResponseData dccsData)
        {

        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            // Any action not matched below keeps this result and gets the generic error response
            // with a Failed status.
            SkillModuleResult result = new SkillModuleResult();
            
            // "UIInput_QUATAVIK" is routed to launching only when an ambiguous list was stored earlier.
            // That happens when TryToLaunchApp offers a choice, and the user's pick then arrives
            // as this action.
            if (dccsData.Action.Equals("Open", StringComparison.OrdinalIgnoreCase) || 
                dccsData.Action.Equals("OpenApp", StringComparison.OrdinalIgnoreCase) ||
                (dccsData.Action.Equals("UIInput_QUATAVIK", StringComparison.OrdinalIgnoreCase) && this.EntityValues.ContainsKey("AmbiguousApplicationList")) 
                )
            {
                result = TryToLaunchApp(dccsData);
            }
            else if (dccsData.Action.Equals("Close", StringComparison.OrdinalIgnoreCase) || dccsData.Action.Equals("CloseApp", StringComparison.OrdinalIgnoreCase))
            {
                result = TryToCloseApp(dccsData);
            }
            else if (dccsData.Action.Equals("UninstallApp", StringComparison.OrdinalIgnoreCase))
            {
                result = TryToUninstallApp(dccsData);
            }
            else if (dccsData.Action.Equals("OpenRecentFileWithApp", StringComparison.OrdinalIgnoreCase))
            {
                result = TryToLaunchRecentFile(dccsData);
            }
            else
            {
                // Unknown actions, and a UIInput_QUATAVIK pick when no ambiguous list is stored,
                // end here.
                result.Response = SpeechStrings.ErrorResponse;
                result.Result = ProcessResult.Failed;
            }

            return result;
        }

        private SkillModuleResult TryToUninstallApp(DCCSResponseData dccsData)
        {
            // Reads the first value of the "Application" property, matching the key
            // case-insensitively and not through PropertyName. If the property is absent, appName
            // is null and is passed on as is.
            var appName = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals("Application", StringComparison.OrdinalIgnoreCase))?.Values?[0];
            SkillModuleResult result = new SkillModuleResult();

            UninstallAppItem uninstallItem = null;
            // Candidates are tried in the order the manager returns them. The first one that still
            // exists on this machine is used and the rest are ignored.
            foreach (var item in UninstallAppManager.Instance.GetAllUninstallAppItem(appName))
            {
                if (CheckUninstallAppItem(item))
                {
                    uninstallItem = item;
                    break;
                }
            }

            if (uninstallItem != null)
            {
                // 在白名单列表中
                string target = AppNameConverter.Instance.GetUnintallAppWhiteList().FirstOrDefault(item => UninstallAppManager.Instance.ConvertChineseToPinyin(item).Equals(uninstallItem.DisplayNamePinyin, StringComparison.OrdinalIgnoreCase));
                // A whitelist hit refuses the uninstall and names the matching whitelist entry in
                // the response, so nothing is launched.
                if (!string.IsNullOrEmpty(target))
                {
                    result.Response = string.Format(SpeechStrings.Application_Uninstall_Associate, target);
                    result.Result = ProcessResult.Failed;
                    return result;
                }

                if (!string.IsNullOrEmpty(uninstallItem.UninstallString))
                {
                    // Cuts the command at the first NUL character, e.g. "uninst.exe\0junk" becomes
                    // "uninst.exe", so trailing data in the stored string is not passed on.
                    if (uninstallItem.UninstallString.Contains("\0"))
                    {
                        uninstallItem.UninstallString = uninstallItem.UninstallString.Substring(0, uninstallItem.UninstallString.IndexOf("\0"));
                    }
                }

                // 显示“设置”中程序列表的情况
                if (uninstallItem.Type == AppType.UWP)
                {
                    // For UWP items this module does not uninstall anything itself. It returns the
                    // item in result.Action, with the entity values and request serialized as
                    // widget data, for the caller to act on.
                    result.Result = ProcessResult.Success;
                    result.Response = SpeechStrings.Application_Uninstall_Open_Success;
                    if (result.Result == ProcessResult.Success)
                    {
                        result.TTSType = SkillTTSType.Play;
                        result.Action = new SkillResultActionData()
                        {
                            ActionName = nameof(ApplicationModule),
                            ActionItem = uninstallItem,
                            ActionData = JsonConvert.SerializeObject(new WidgetData() { EntityValues = this.EntityValues, DCCSResponse = dccsData })
                        };
                    }
                    else
                    {
                        result.Result = ProcessResult.Success;
                        result.Response = SpeechStrings.Application_Uninstall_Open_Failure;
                    }
                }
                else if (uninstallItem.Type == AppType.Win32) // 控制面板程序列表情况
                {
                    // Success is reported as soon as the uninstall is queued. Task.Run does not
                    // wait, so the response is returned before the uninstaller finishes, and its
                    // outcome is not seen here.
                    result.Result = ProcessResult.Success;
                    result.Response = SpeechStrings.Application_Uninstall_Open_Success;
                    Task.Run(() => UninstallAppManager.Uninstall(uninstallItem));
                }
            }
            else
            {
                // Reached when no candidate passed CheckUninstallAppItem, including when the
                // manager returned none.
                result.Response = SpeechStrings.Application_Uninstall_No_Associate;
                result.Result = ProcessResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the item can still be acted on. Any exception, such as a missing
        /// separator in the strings it slices, is logged and turned into false.
        /// </summary>
        private bool CheckUninstallAppItem(UninstallAppItem item)
        {
            Logger.Instance.Info(ClassName, nameof(CheckUninstallAppItem), "Start");
            bool bRet = false;
            try
            {
                if (item == null)
                {
                    Logger.Instance.Error(ClassName, nameof(CheckUninstallAppItem), "UninstallAppItem is null");
                    bRet = false;
                }
                else if (item.Type == AppType.Win32)
                {
                    // MSI-based uninstall commands are accepted without a file check.
                    if (item.UninstallString.Contains("MsiExec.exe"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = File.Exists(item.UninstallString.Substring(0, item.UninstallString.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) + ".exe".Length).Replace("\"", ""));
                    }
                    Logger.Instance.Info(ClassName, nameof(CheckUninstallAppItem), "Check result={0}, Type={1}, UninstallString={2}", bRet.ToString(), item.Type, item.UninstallString);
                }
                else if(item.Type == AppType.UWP)
                {
                    // Takes the package name before the first underscore, e.g.
                    // "Contoso.App_abc123" gives "Contoso.App".
                    var packageName = item.PackageFamilyName.Substring(0, item.PackageFamilyName.IndexOf("_"));
                    string cmdOutput = "";
                    // Only names made of letters, digits, '.' and '-' go into the PowerShell
                    // command; any other character makes the check false without running it. The
                    // package counts as installed only if the command succeeds and prints
                    // something.
                    bRet = packageName.All(c => char.IsLetterOrDigit(c) || c == '.' || c == '-')
                        && NativeHelper.CommandLineExcute(string.Format("PowerShell Get-AppxPackage -Name \"{0}\"", packageName), ref cmdOutput) && !string.IsNullOrEmpty(cmdOutput);
                    Logger.Instance.Info(ClassName, nameof(CheckUninstallAppItem), "Check result={0}, Type={1}, PackageFamilyName={2}", bRet.ToString(), item.Type, item.PackageFamilyName);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(CheckUninstallAppItem), "Exception occur, Message is: {0}", ex.Message);
                bRet = false;
            }
            Logger.Instance.Info(ClassName, nameof(CheckUninstallAppItem), "End, Check result={0}", bRet.ToString());
            return bRet;
        }

        private SkillModuleResult TryToLaunchApp(DCCSResponseData dccsData)
        {
            SkillModuleResult result = new SkillModuleResult();
            // The out values from FindAppName are only set to found values when it returns true.
            // On false both are null.
            if (this.FindAppName(dccsData, out var applicationFile, out var appInfo))
            {
                try
                {
                    var launchMgr = new AppLaunchManager(applicationFile, appInfo);

                    // A return value of 0 from DoAppLaunch is treated as success, and any other
                    // value as a failed launch.
                    if (launchMgr.DoAppLaunch() == 0)
                    {
                        result.Response = string.Format(SpeechStrings.AppLaunch_Launch, applicationFile);
                        result.Result = ProcessResult.Success;
                    }
                    else
                    {
                        result.Response = string.Format(SpeechStrings.AppLaunch_NoLaunch, applicationFile);
                        result.Result = ProcessResult.Failed;
                    }
                }
                catch (Exception ex)
                {
                    // An exception from creating the manager or launching gives the same NoLaunch
                    // response as a non-zero return code.
                    Logger.Instance.Warn(ClassName, nameof(TryToLaunchApp), "AppLaunch: Exception starting response for " + applicationFile + ". " + ex.Message);
                    result.Response = string.Format(SpeechStrings.AppLaunch_NoLaunch, applicationFile);
                    result.Result = ProcessResult.Failed;
                }

                // 如果是启动程序的场景，UIInputProcess失效
                if (dccsData.Action.Equals("UIInput_QUATAVIK", StringComparison.OrdinalIgnoreCase))
                {
                    result.UIInputProcessSkillResult = true;
                }
                
            }
            else
            {
                // Only when no exact match exists does the module check whether the name is
                // ambiguous, so an exact match always wins over the choice UI.
                if (FindAppNameAmbiguous(dccsData, out var closestMatches))
                {
                    Logger.Instance.Debug(ClassName, nameof(TryToLaunchApp), "Determined that we have an ambiguous app name... Show the choice UI... Options are: " + string.Join(", ", closestMatches));

                    // The stored list lets ExecuteResponse route the later UIInput_QUATAVIK action
                    // back into launching. FindAppName reads this entry only when it holds a
                    // non-empty string.
                    EntityValues.Add("AmbiguousApplicationList", closestMatches);
                    result.Action = new SkillResultActionData()
                    {
                        ActionName = "AddWidget",
                        ActionData = JsonConvert.SerializeObject(new WidgetData() { EntityValues = this.EntityValues, DCCSResponse = dccsData })
                    };
                    result.Response = SpeechStrings.AppLaunch_Ambiguous;
                    result.Result = ProcessResult.Success;
                }
                else if (!new CultureInfo(Native.GetUserDefaultUILanguage()).Equals(Thread.CurrentThread.CurrentUICulture))
                {
                    Logger.Instance.Warn(ClassName, nameof(TryToLaunchApp), "AppLaunch: Could not find app. Note: the Evritra Voice language and the OS display language do not match for " + applicationFile + ".");
                    result.Response = string.Format(SpeechStrings.AppLaunch_LanguageDiscrepency);
                    result.Result = ProcessResult.Failed;
                }
                else
                {
                    Logger.Instance.Info(ClassName, nameof(TryToLaunchApp), "AppLaunch: app does not exist in cataloger response for " + applicationFile + ".");
                    result.Response = string.Format(SpeechStrings.AppLaunch_AppNonexist);
                    result.Result = ProcessResult.Failed;
                }
            }

            return result;
        }

        /// <summary>
        /// Tries each requested name in order and stops at the first one that yields an ambiguous
        /// list. With no property, the empty array gives false and an empty list.
        /// </summary>
        private bool FindAppNameAmbiguous(DCCSResponseData dccsData, out IEnumerable<string> fuzzyList)
        {
            string[] appNames = dccsData.Properties?.FirstOrDefault(p => p.Key == PropertyName)?.Values ?? new string[0];

            foreach (var appName in appNames)
            {
                if (FindAppNameAmbiguous(appName, out fuzzyList))
                    return true;
            }

            fuzzyList = Enumerable.Empty<string>();
            return false;
        }

        private bool FindAppNameAmbiguous(string lookupName, out IEnumerable<string> fuzzyList)
        {
            // Only the closest-matches text from the cataloger is used here. Its boolean result
            // and the app info are discarded.
            AppCataloger.Instance.GetAppInfoFromNameOrAlias(lookupName, out var closestMatches, out _);

            // A single match has no separator and does not count as ambiguous. For example,
            // "Notepad *** Notepad++" splits into "Notepad" and "Notepad++", and each part is
            // trimmed.
            if (!string.IsNullOrWhiteSpace(closestMatches) && closestMatches.Contains(" *** "))
            {
                fuzzyList = closestMatches.Split(new[] { " *** " }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());
                return true;
            }

            fuzzyList = Enumerable.Empty<string>();
            return false;
        }

        private protected bool FindAppName(DCCSResponseData dccsData, out string appName, out AppLaunchParams appInfo)
        {
            string[] appNamesOrPages = null;

            // A pick from the choice UI, stored as a string, takes priority over the request's
            // properties. Otherwise the property values are searched.
            if (EntityValues.ContainsKey("AmbiguousApplicationList"))
            {
                if ((EntityValues["AmbiguousApplicationList"] is string tmp) && !string.IsNullOrWhiteSpace(tmp))
                {
                    appNamesOrPages = new string[] { tmp };
                }
            }
            if (appNamesOrPages == null)
            {
                appNamesOrPages = dccsData.Properties?.FirstOrDefault(p => p.Key == PropertyName)?.Values ?? new string[0];
            }

            // Names are tried in order and the first resolved one wins. If none resolves, both out
            // values are null.
            foreach (string appNameOrPage in appNamesOrPages)
            {
                if (FindAppName(appNameOrPage, out appName, out appInfo))
                    return true;
            }

            appName = null;
            appInfo = null;
            return false;
        }

        private protected bool FindAppName(string appOrSystemPageName, out string appName, out AppLaunchParams appInfo)
        {
            // When a derived module reports the name "SystemManagement", this always returns true.
            // An unknown name falls back to the catalog entry for "windows".
            if (this.ModuleName.Equals("SystemManagement"))
            {
                if (!FindInExecList(appOrSystemPageName, out appName, out appInfo))
                {//Add tie breaker
                    FindInExecList("windows", out appName, out appInfo);
                }

                // Looks the name up as a resource key in the current service culture. If a
                // localized page name exists, it replaces appName while appInfo stays from the
                // catalog lookup.
                var systemPageName = Localization.Skills.SystemPage.DisplayStrings.ResourceManager.GetString(appOrSystemPageName, CultureInfoManager.CurrentServiceCulture);

                if( !string.IsNullOrEmpty(systemPageName))
                {//Add the specific page name
                    appName = systemPageName;
                }
                return true;
            }
            else
            {
                return FindInExecList(appOrSystemPageName, out appName, out appInfo);
            }
        }

        private protected bool FindInExecList( string name, out string appName, out AppLaunchParams appInfo)
        {
            // An empty or null name is never sent to the cataloger and gives false with both out
            // values null.
            if (!string.IsNullOrEmpty(name) && AppCataloger.Instance.GetAppInfoFromNameOrAlias(name, out appName, out appInfo))
            {
                return true;
            }

            appName = null;
            appInfo = null;
            return false;
        }

        private SkillModuleResult TryToLaunchRecentFile(DCCSResponseData dccsData)
        {
            // Starts as a generic failure, so a missing or blank application property returns this
            // unchanged.
            SkillModuleResult result = new SkillModuleResult() 
            { 
                Response = SpeechStrings.ErrorResponse,
                Result = ProcessResult.Failed
            };

            // Only the first value of the property is used, unlike FindAppName, which tries each
            // value.
            string applicationFile = dccsData.Properties?.FirstOrDefault(p => p.Key == PropertyName)?.Values?.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(applicationFile))
            {
                (string displayName, string recentAccess) = FileManager.GetMostRecentFiles(applicationFile);
                // Both the display name and the recent-access path must be non-empty. Otherwise
                // the file is reported as not existing.
                if (string.IsNullOrEmpty(displayName) || string.IsNullOrEmpty(recentAccess))
                {
                    Logger.Instance.Info(ClassName, nameof(TryToLaunchRecentFile), "RecentFileLaunch: file does not exist in recent file list for " + applicationFile + ".");
                    result.Response = string.Format(SpeechStrings.FileLaunch_FileNonexist);
                    result.Result = ProcessResult.Failed;
                }
                else
                {
                    try
                    {
                        // The result is replaced wholesale by DoFileLaunch. This catch covers
                        // exceptions that escape it.
                        result = DoFileLaunch(applicationFile, recentAccess);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Warn(ClassName, nameof(TryToLaunchRecentFile), "RecentFileLaunch: Exception starting response for " + applicationFile + ". " + ex.Message);
                        result.Response = string.Format(SpeechStrings.FileLaunch_NoLaunch, applicationFile);
                        result.Result = ProcessResult.Failed;
                    }
                }

            }

            return result;
        }

        private SkillModuleResult DoFileLaunch(string application, string fullName)
        {
            SkillModuleResult result = new SkillModuleResult();

            Logger.Instance.Info(ClassName, nameof(DoFileLaunch), fullName);

            try
            {
                // Starts the recent-file path directly. The response names the application, not
                // the file.
                Process.Start(fullName);
                Logger.Instance.Info(ClassName, nameof(DoFileLaunch), $"RecentFileLaunch({DateTime.Now:0:h:mm:ss.fff}) Added handler timeout");
                result.Response = string.Format(SpeechStrings.FileLaunch_Launch, application);
                result.Result = ProcessResult.Success;
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn(ClassName, nameof(DoFileLaunch), "Exception launching RecentFile process " + application + ": " + ex.Message);
                result.Response = string.Format(SpeechStrings.FileLaunch_NoLaunch, application);
                result.Result = ProcessResult.Failed;
            }

            return result;
        }

        private SkillModuleResult TryToCloseApp(DCCSResponseData dccsData)
        {
            SkillModuleResult result = new SkillModuleResult();

            // Closing uses the same name resolution as launching but never offers the ambiguity
            // choice UI. An unresolved name goes straight to the language check.
            if (!this.FindAppName(dccsData, out var applicationFile, out var appInfo))
            {
                if (!new CultureInfo(Native.GetUserDefaultUILanguage()).Equals(Thread.CurrentThread.CurrentUICulture))
                {
                    Logger.Instance.Warn(ClassName, nameof(TryToLaunchApp), "AppLaunch: Could not find app. Note: the Evritra Voice language and the OS display language do not match for " + applicationFile + ".");
                    result.Response = string.Format(SpeechStrings.AppLaunch_LanguageDiscrepency);
                    result.Result = ProcessResult.Failed;
                }
                else
                {
                    Logger.Instance.Info(ClassName, nameof(TryToLaunchApp), "AppLaunch: app does not exist in cataloger response for " + applicationFile + ".");
                    result.Response = string.Format(SpeechStrings.AppLaunch_AppNonexist);
                    result.Result = ProcessResult.Failed;
                }
            }
            else
            {
                try
                {
                    var launchMgr = new AppLaunchManager(applicationFile, appInfo);

                    // As with launching, 0 from DoAppClose means the close succeeded and any other
                    // value means it failed.
                    if (launchMgr.DoAppClose() == 0)
                    {
                        result.Response = string.Format(SpeechStrings.AppLaunch_Close, applicationFile);
                        result.Result = ProcessResult.Success;
                    }
                    else
                    {
                        result.Response = string.Format(SpeechStrings.AppLaunch_NoClose, applicationFile);
                        result.Result = ProcessResult.Failed;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Warn(ClassName, nameof(TryToLaunchApp), "AppLaunch: Exception starting response for " + applicationFile + ". " + ex.Message);
                    result.Response = string.Format(SpeechStrings.AppLaunch_NoClose, applicationFile);
                    result.Result = ProcessResult.Failed;
                }
            }
            return result;
        }
    }
}
