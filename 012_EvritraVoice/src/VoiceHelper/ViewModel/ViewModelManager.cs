/*
 * Coordinates the helper's commands and lifetime from one lazily created instance.
 * HandleCommandLineArgs looks for one of two markers in a command string. One raises a toast
 * request, and the other launches a packaged app with the rest of the string as its argument. Each
 * recognised command restarts a 30-second timer, and when it elapses the instance raises a close
 * request. Window work goes out only through MainWindowEvent, so subscribers do the UI part.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.Service;
using Evritra.Voice.VoiceHelper.Common;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Policy;
using System.Timers;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace Evritra.Voice.VoiceHelper.ViewModel
{
    class ViewModelManager
    {
        #region Fields

        private static ViewModelManager _instance;
        static readonly string ClassName = typeof(ViewModelManager).Name;

        private static readonly object _sLock = new object();

        /// <summary>
        /// The constructor does not start it; it first runs when RestartTimer is called, so without
        /// a recognised command it never elapses. Its Elapsed event fires on a thread-pool thread.
        /// </summary>
        Timer _autoCloseTimer;

        /// <summary>
        /// Measures the time since the last restart, only for the log lines.
        /// </summary>
        Stopwatch _watch = new Stopwatch();

        #endregion

        #region Constructor
        private ViewModelManager()
        {
            // 30,000 ms, so the close request comes 30 seconds after the most recent command.
            double interval = 30000.0d;
            _autoCloseTimer = new Timer(interval);
            _autoCloseTimer.Elapsed += AutoCloseTimer_Elapsed;
        }
        #endregion

        #region Properties
        public static ViewModelManager Instance
        {
            get
            {
                // The second check inside the lock stops two threads that both saw null from each
                // creating an instance.
                if (_instance == null)
                {
                    lock (_sLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ViewModelManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Raised on whichever thread calls the method, including the timer's thread for the close
        /// request.
        /// </summary>
        public event EventHandler<MainWindowEventArgs> MainWindowEvent;
        #endregion

        #region Public Methods

        public void ExitApplication()
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs { Type = MainWindowEventType.CloseClient});
        }

        public void ShowToast(string message)
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs { Type = MainWindowEventType.ShowToast, Args = message });
        }

        public void HandleCommandLineArgs(string commandLine)
        {
            // A null commandLine throws at the first Contains and is only logged. A string holding
            // both markers takes the toast branch alone, and one holding neither does nothing and
            // leaves the timer untouched.
            try
            {
                Logger.Instance.Info(ClassName, nameof(HandleCommandLineArgs), "commandLine=" + commandLine + ".");
                // Parse command line arguments.
                if (commandLine.Contains("lvh:showtoast"))
                {
                    string strText = StringResources.NavigateToMSStoreToast;
                    ShowToast(strText);

                    RestartTimer("lvh:showtoast");
                }
                else if (commandLine.Contains("lvh:launchuwp"))
                {
                    // Drops as many leading characters as the marker has, so "lvh:launchuwpabc"
                    // yields "abc". The result is the text after the marker only when the marker
                    // begins the string.
                    string strUri = commandLine.Substring("lvh:launchuwp".Length);
                    string pkg_family_name = "E046963F.EvritraVoice_k1h2ywk1493x8!App";
                    string fullName = GetPackageFullNameByFamilyName(pkg_family_name);

                    // The return code is only written to the log.
                    int ret = Native.LaunchWinRTApp_ModelId(pkg_family_name, strUri);
                    Logger.Instance.Info(ClassName, nameof(HandleCommandLineArgs), $"LaunchWinRTApp_ModelId return {ret}");

                    RestartTimer("lvh:launchuwp");
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(HandleCommandLineArgs), "Exception=" + ex.Message + ".");
            }
        }

        public void NavigateUri(string uri)
        {
            try
            {
                Logger.Instance.Info(ClassName, nameof(NavigateUri), "uri=" + uri + ".");
                // Process.Start hands the URI to the shell, which opens it with its registered
                // handler. Failures are logged, not thrown.
                Process.Start(uri);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(NavigateUri), "Exception=" + ex.Message + ".");
            }
        }

        #endregion

        #region Private Methods

        public string GetPackageFullNameByFamilyName(string packageFamilyName)
        {
            try
            {
                string installedPath = "";
                string packageFullName = "";
                var packageManager = new PackageManager();
                var packages = packageManager.FindPackagesForUser("", packageFamilyName);
                if (packages != null && packages.Count() > 0)
                {
                    Logger.Instance.Info(ClassName, nameof(GetPackageFullNameByFamilyName), "UWP app detected.");
                    // Returns from inside the loop, so only the first package found is used, and
                    // the value is the name of its install folder. Null comes back when no package
                    // matches or an exception is caught.
                    foreach (Package package in packages)
                    {
                        installedPath = package.InstalledLocation.Path;
                        packageFullName = package.InstalledLocation.Name;
                        Logger.Instance.Info(ClassName, nameof(GetPackageFullNameByFamilyName), "InstalledPath=" + installedPath + ", packageFullName=" + packageFullName + ".");
                        return packageFullName;
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(GetPackageFullNameByFamilyName), "Exception=" + ex.Message);
            }
            return null;
        }


        #endregion

        #region Event Handlers
        private void AutoCloseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first makes the logged value the time since the last restart.
            _watch.Stop();
            Logger.Instance.Info(ClassName, nameof(AutoCloseTimer_Elapsed), $"Elapsed Time: {_watch.ElapsedMilliseconds} ms");
            // The close request reaches subscribers on the pool thread, and MainWindow queues it
            // onto its dispatcher.
            ExitApplication();
        }
        #endregion

        #region Timer Methods
        private void RestartTimer(string sender)
        {
            Logger.Instance.Info(ClassName, nameof(RestartTimer), "Refresh timer, sender=" + sender+ ".");
            Logger.Instance.Info(ClassName, nameof(RestartTimer), $"Restart Time: {_watch.ElapsedMilliseconds} ms");
            // Stop then Start begins a fresh 30-second interval, so each new command pushes the
            // close back. The watch is reset alongside it.
            if (_autoCloseTimer != null)
            {
                _autoCloseTimer.Stop();
                _autoCloseTimer.Start();
                _watch.Restart();
            }
        }
        #endregion
    }

    public enum MainWindowEventType
    {
        Invalid,
        ShowToast,
        CloseClient,
        LaunchUWP
    }

    /// <summary>
    /// Carries the request kind and an optional payload; for ShowToast the payload is the message
    /// string.
    /// </summary>
    public class MainWindowEventArgs
    {
        public MainWindowEventType Type { get; set; }
        public object Args { get; set; }
    }
}
