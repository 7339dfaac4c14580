/*
 * Starts or closes one catalogued app and, after a launch, watches for the app's first window.
 * DoAppLaunch subscribes a stored handler to the window manager's NewWindowOpened event and arms a
 * one-shot timer. It then starts the app in one of three ways chosen by AppType: ShellExecute for
 * Win32, an AppUserModelId launch for WinRT, or Process.Start on the raw string for anything else.
 * Whichever comes first, a matching window or the timer, unsubscribes the handler and disposes the
 * timer. The launch status is returned at once, without waiting for either. DoAppClose kills a
 * Win32 process found by its executable name.
 */
using System;
using System.Threading;
using Evritra.Voice.Common;
using System.Diagnostics;
using System.IO;

namespace Evritra.Voice.ActionEngine.WindowManagement
{
    public class AppLaunchManager
    {
        //This class handles the app launch as well as app close which is 
        //complimented by app launch from the app catalog.

        //These functions will be invoked by the RetrieveAction class to execute the actions
        //It exports 2 apis:
        //appLaunch and appClose

        private const string ClassName = "AppLaunchManager";

        /// <summary>
        /// Set by Process.Start in the Win32 branch only, so it stays null for the other launch
        /// types. It can also be null when the shell hands the file to a program that is already
        /// running.
        /// </summary>
        Process appProcess = null;
        string appName = null;

        /// <summary>
        /// Launch description from the caller. Every type test and every path comparison reads
        /// AppType and ExecStr from it.
        /// </summary>
        AppLaunchParams appInfo;

        /// <summary>
        /// After the application launches, even if there's still window handler for this App, 
        /// the app might not be really functional as in will not accept any Evritra Voice API inputs.
        /// This timer waits for some time before reporting back launch status completion to host.
        /// </summary>
        #region Application Launch Window ReadyCheck
        public const int APP_HANDLER_TIMEOUT = 10000;  //10 sec
        /// <summary>
        /// One-shot timer created before each start call. Both the timeout callback and the
        /// matching-window path dispose it.
        /// </summary>
        System.Threading.Timer HandlerTimer = null;

        /// <summary>
        /// Kept in a field because removing an event handler needs the same delegate instance that
        /// was added. A fresh lambda at removal time would leave the subscription in place.
        /// </summary>
        EventHandler<IntPtr> HandlerRef;
        #endregion

        /// <summary>
        /// Plain case-sensitive string comparison against the AppLaunchParams constants. For
        /// AppType "URI" both IsWin32 and IsWinRT are false, which sends DoAppLaunch to its last
        /// branch.
        /// </summary>
        bool IsWin32 { get { return appInfo.AppType.Equals(AppLaunchParams.Win32); } }
        bool IsWinRT { get { return appInfo.AppType.Equals(AppLaunchParams.WinRT); } }

        public AppLaunchManager(string appName, AppLaunchParams appInfo)
        {
            this.appName = appName;
            this.appInfo = appInfo;
        }

        /// <summary>
        /// Runs on a thread-pool thread when no matching window arrived within APP_HANDLER_TIMEOUT.
        /// It only logs and tears down, and it does not change the status DoAppLaunch already
        /// returned.
        /// </summary>
        private void ApplaunchTimeoutHandler(object state)
        {
            Logger.Instance.Info(ClassName, "ApplaunchTimeoutHandler", $"Applaunch({DateTime.Now:0:h:mm:ss.fff})(appName = {appName}): "
                                          + $"Applaunch handler expired after {APP_HANDLER_TIMEOUT/1000} seconds");

            HandlerTimer.Dispose();
            WindowManager.Instance.NewWindowOpened -= HandlerRef;
        }

        /// <summary>
        /// Called for every window the window manager reports while subscribed, including windows
        /// of unrelated apps, so it filters before unsubscribing.
        /// </summary>
        private void NewAppWindowOpenedHandler(object sender, IntPtr newWindowHandle)
        {
            WindowWrapper newWindow = WindowManager.Instance.GetWindow(newWindowHandle);

            Logger.Instance.Info(ClassName, "NewAppWindowOpenedHandler", $"AppLaunchResponse handler: New window opened {newWindow.WindowShortName}");

            // Win32 match: the window's process is not WinRT and its executable path equals
            // ExecStr once both go through NormalizePath. For example, "c:\apps\foo.exe" and
            // "C:\Apps\Foo.exe" both become "C:\APPS\FOO.EXE".
            bool b_Win32 = IsWin32 && !newWindow.IsWinRT && NormalizePath(newWindow.ProcessFileName) == NormalizePath(appInfo.ExecStr);
            // This test is written as !IsWin32, so a URI-type launch also counts as matched only
            // when a WinRT window's AppUserModeId equals ExecStr exactly, with case counting.
            bool b_WinRT = !IsWin32 && newWindow.IsWinRT && newWindow.AppUserModeId == appInfo.ExecStr;

            // A non-matching window is logged with the expected and actual values and then
            // ignored. The subscription and timer stay active, so a later window can still match.
            if(!b_Win32 && !b_WinRT)
            {
                Logger.Instance.Info(ClassName, "NewAppWindowOpenedHandler", "AppLaunchResponse handler: Newly openned window not mine");
                if (IsWin32)
                {
                    string debugMsg = string.Format("Want Win32, got {0}. Want {1}, got {2}", !newWindow.IsWinRT, NormalizePath(appInfo.ExecStr), NormalizePath(newWindow.ProcessFileName));
                    Logger.Instance.Info(ClassName, "NewAppWindowOpenedHandler", "AppLaunchResponse handler: " + debugMsg);
                }
                else
                {
                    string debugMsg = string.Format("Want WinRT, got {0}. Want {1}, got {2}", newWindow.IsWinRT, appInfo.ExecStr, newWindow.AppUserModeId);
                    Logger.Instance.Info(ClassName, "NewAppWindowOpenedHandler", "AppLaunchResponse handler: " + debugMsg);
                }
                return;
            }
            
            Logger.Instance.Info(ClassName, "NewAppWindowOpenedHandler", $"AppLaunchResponse handler: Found window associated with {appInfo.ExecStr}");

            // Once matched, the handler removes itself and cancels the timer, so
            // ApplaunchTimeoutHandler does not fire later for this launch.
            WindowManager.Instance.NewWindowOpened -= HandlerRef;
            HandlerTimer.Dispose();
        }

        /// <summary>
        /// Builds the key used to compare two paths. Null or whitespace gives null; anything else
        /// becomes a full, upper-cased path with trailing separators removed, so differences in
        /// case or a trailing slash do not block a match.
        /// </summary>
        private string NormalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            // Absolute paths and file URIs go through Uri, and LocalPath gives the filesystem form.
            // Relative or bare names are used as given.
            // Example: "C:\Apps\Foo.exe\" becomes "C:\APPS\FOO.EXE".
            string localPath = Uri.TryCreate(path, UriKind.Absolute, out Uri uri) ? uri.LocalPath : path;
            // GetFullPath resolves a relative name against the current directory, so a bare
            // "foo.exe" is compared as a full path under that directory.
            return Path.GetFullPath(localPath)
                       .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                       .ToUpperInvariant();
        }

        /// <summary>
        /// Returns Common.ErrorCode.OK as an int when the start call returns without throwing, and
        /// ERR_GENERAL after an exception. The window match is tracked separately and never changes
        /// this value.
        /// </summary>
        public int DoAppLaunch()
        {
            int status = 0;

            string logDetails = "{" 
                                + "\nLaunching app " + appName + ":" 
                                + "\n  appType = " + appInfo.AppType
                                + "\n  execStr to check = " + appInfo.ExecStr
                                + "\n  initFile = " + (appInfo.InitFile ?? "None")
                                + "\n  initial args = " + (appInfo.Args ?? "None")
                                + "\n  workingDir = " + (appInfo.WorkingDir ?? "None")
                                + "}";

            Logger.Instance.Info(ClassName, "DoAppLaunch", logDetails);

            // Subscribing before the start call means a window that appears while the process is
            // still starting is not missed.
            HandlerRef = (sender, e) => NewAppWindowOpenedHandler(sender, e);
            WindowManager.Instance.NewWindowOpened += HandlerRef;

            if (IsWin32)
            {
                // When InitFile is set, it is the thing opened, for example a file handled by its
                // associated program. ExecStr remains the path the window check expects.
                string path_to_start = appInfo.InitFile ?? appInfo.ExecStr;
                ProcessStartInfo startInfo = new ProcessStartInfo(path_to_start)
                {
                    WindowStyle = ProcessWindowStyle.Normal,
                    FileName = path_to_start,   // process start issue: in some scenario the initFile is not an executable file
                                              // but current directory, so it will result in an error:
                                              // This file does not have an app associated for ShellExecute
                                              // Explicit setting of FileName fixed that issue
                    UseShellExecute = true,
                    CreateNoWindow = false,
                    Arguments = appInfo.Args,
                    WorkingDirectory = appInfo.WorkingDir
                };

                try
                {
                    // A period of Timeout.Infinite makes the callback fire once, after 10000 ms.
                    // It is created before the start call so the matching-window path has a timer
                    // to dispose.
                    HandlerTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ApplaunchTimeoutHandler),
                                                              null,
                                                              (int)APP_HANDLER_TIMEOUT,
                                                              System.Threading.Timeout.Infinite);
                    appProcess = Process.Start(startInfo);
                    Logger.Instance.Info(ClassName, "DoAppLaunch", $"AppLaunch({DateTime.Now:0:h:mm:ss.fff}) Added handler timeout");

                    status = (int)Common.ErrorCode.OK;
                }
                catch (Exception ex)
                {
                    string pathMsg = (appInfo.InitFile == null)
                                   ? "fname=" + appInfo.ExecStr
                                   : "fname=" + appInfo.InitFile + ", desiredFname=" + appInfo.ExecStr;
                    Logger.Instance.Warn(ClassName, "DoAppLaunch", "Exception launching Win32 process with " + pathMsg + ": " + ex.Message);
                    // Only ERROR_ELEVATION_REQUIRED (740) removes the app from the catalog; the
                    // system's message is localized. Both branches still report ERR_GENERAL.
                    if ((ex as System.ComponentModel.Win32Exception)?.NativeErrorCode == 740)
                    {
                        status = (int)Common.ErrorCode.ERR_GENERAL;
                        AppCataloger.Instance.RemoveCatalogEntry(appName);
                    }
                    else
                    {
                        status = (int)Common.ErrorCode.ERR_GENERAL;
                    }
                    // A failed start produces no window, so the subscription and timer are
                    // released right away. The ?. covers an exception thrown before the timer was
                    // assigned.
                    WindowManager.Instance.NewWindowOpened -= HandlerRef;
                    HandlerTimer?.Dispose();
                }
            }
            else if (IsWinRT)
            {
                try
                {
                    HandlerTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ApplaunchTimeoutHandler),
                                                              null,
                                                              (int)APP_HANDLER_TIMEOUT,
                                                              System.Threading.Timeout.Infinite);
                    // WinRT apps are started by the AppUserModelId held in ExecStr, with Args
                    // passed along.
                    Native.LaunchWinRTApp_ModelId(appInfo.ExecStr, appInfo.Args);
                    Logger.Instance.Info(ClassName, "DoAppLaunch", $"AppLaunch({DateTime.Now:0:h:mm:ss.fff}) Added handler timeout");

                    status = (int)Common.ErrorCode.OK;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Warn(ClassName, "DoAppLaunch", "Exception launching WinRT process " + appName + ": " + ex.Message);
                    status = (int)Common.ErrorCode.ERR_GENERAL;
                    WindowManager.Instance.NewWindowOpened -= HandlerRef;
                    HandlerTimer?.Dispose();
                }
            }
            else
            {
                try
                {
                    // use Process.Start to launch special uri, like "ms-settings:"
                    // Same one-shot window wait as the other launch types.
                    HandlerTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ApplaunchTimeoutHandler),
                                                              null,
                                                              (int)APP_HANDLER_TIMEOUT,
                                                              System.Threading.Timeout.Infinite);
                    // The whole ExecStr goes to the shell, so a protocol string such as
                    // "ms-settings:" opens its registered handler. Args, InitFile and WorkingDir
                    // are not used in this branch.
                    Process.Start(appInfo.ExecStr);
                    Logger.Instance.Info(ClassName, "DoAppLaunch", $"AppLaunch({DateTime.Now:0:h:mm:ss.fff}) Added handler timeout");
                    status = (int)Common.ErrorCode.OK;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Warn(ClassName, "DoAppLaunch", "Exception launching URI process " + appName + ": " + ex.Message);
                    status = (int)Common.ErrorCode.ERR_GENERAL;
                    WindowManager.Instance.NewWindowOpened -= HandlerRef;
                    HandlerTimer?.Dispose();
                }
            }
         
            return status;
        }

        /// <summary>
        /// Returns ERR_GENERAL unless a Win32 process was killed or the WinRT branch ran without
        /// throwing. URI-type apps fall through both branches and get ERR_GENERAL.
        /// </summary>
        public int DoAppClose()
        {
            int status = (int)Common.ErrorCode.ERR_GENERAL;
            if (IsWin32)
            {
                try
                {
                    // Scans every running process and stops at the first name match, so only one
                    // instance is killed even when several are running.
                    foreach (Process clsProcess in Process.GetProcesses())
                    {
                        string processName = clsProcess.ProcessName.ToLower();

                        // Matches on file name only. ExecStr "c:\apps\foo.exe" gives "foo", which
                        // equals a process named "Foo" after lower-casing; the directory is not
                        // compared.
                        if (Path.GetFileNameWithoutExtension(appInfo.ExecStr).ToLower().CompareTo(processName) == 0)
                        {
                            Logger.Instance.Info(ClassName, "DoAppClose", "Win32 App has been closed.");
                            // Kill ends the process without a normal close. An exception thrown
                            // here or during the scan lands in the catch below and yields
                            // ERR_GENERAL.
                            clsProcess.Kill();
                            status = (int)Common.ErrorCode.OK;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    status = (int)Common.ErrorCode.ERR_GENERAL;
                    Logger.Instance.Warn(ClassName, "DoAppClose", "Win32 App has't been closed.");
                }

            }
            else if (IsWinRT)
            {
                try
                {
                    // This branch only arms the same timeout timer used for launching and reports
                    // OK. Nothing in it ends a process or subscribes a window handler.
                    HandlerTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ApplaunchTimeoutHandler),
                                                              null,
                                                              (int)APP_HANDLER_TIMEOUT,
                                                              System.Threading.Timeout.Infinite);
                    Logger.Instance.Info(ClassName, "DoAppClose", $"AppLaunch({DateTime.Now:0:h:mm:ss.fff}) Added handler timeout");

                    status = (int)Common.ErrorCode.OK;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Warn(ClassName, "DoAppClose", "Exception launching WinRT process " + appName + ": " + ex.Message);
                    status = (int)Common.ErrorCode.ERR_GENERAL;
                    WindowManager.Instance.NewWindowOpened -= HandlerRef;
                    HandlerTimer?.Dispose();
                }
            }

            return status;
        }
    }

}
