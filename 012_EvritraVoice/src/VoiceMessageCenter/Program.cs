/*
 * Starts the helper so that one copy runs, using a named mutex to tell whether another process
 * already created it. The first process builds the App with the command-line element that carries
 * a known marker and runs it until an explicit shutdown. Any later process finds the running one
 * and sends its argument to that process's window. It then ends when Main returns.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceHelper;
using Evritra.Voice.VoiceHelper.Common;

namespace Evritra.Voice.VoiceMessageCenter
{
    public class EntryPoint
    {
        #region Fields

        private static readonly string ClassName = nameof(EntryPoint);
        /// <summary>
        /// Held in a static field for the life of the process, so garbage collection does not
        /// release the mutex, and with it the name, while the app runs.
        /// </summary>
        public static Mutex _mutex;

        #endregion

        #region Methods

        [STAThread]
        public static void Main(string[] args)
        {
            Logger.Instance.LoadConfig("QUATAVIK", "VoiceHelper", "VoiceHelper", "OFF");
            try
            {
                // Taken from Environment.GetCommandLineArgs rather than args, and null when no
                // element carries a marker.
                string commandLineArg = GetCommandLineArgs(args);
                Process runningInstance = GetRunningInstance();
                if (runningInstance == null)
                {
                    App app = new App(commandLineArg);
                    ResourceDictionary resourceDictionary = new ResourceDictionary();
                    resourceDictionary.Source = new Uri(@"pack://application:,,,/VoiceHelper;component/Themes/ResourceDictionaries.xaml", UriKind.RelativeOrAbsolute);
                    app.Resources.MergedDictionaries.Add(resourceDictionary);
                    // With explicit shutdown, the toast window coming and going does not end the
                    // app. It runs until MainWindow calls Shutdown after closing.
                    app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    app.Run();
                }
                else
                {
                    // hand runningInstance 
                    HandleRunningInstance(runningInstance, commandLineArg);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and Main then returns, ending the process.
                Logger.Instance.Error(ClassName, nameof(Main), "Failed for {0}", ex.Message);
            }
        }

        public static Process GetRunningInstance()
        {
            try
            {
                string appName = Assembly.GetExecutingAssembly().GetName().Name;
                // isNewInstance is false when a mutex with this name already exists, which marks
                // this process as a later copy.
                _mutex = new Mutex(true, appName, out bool isNewInstance);
                Logger.Instance.Debug(ClassName, nameof(GetRunningInstance), $"appName={appName}, isNewInstance={isNewInstance}");
                if (!isNewInstance)
                {
                    Process currentProcess = Process.GetCurrentProcess();
                    Logger.Instance.Debug(ClassName, nameof(GetRunningInstance), $"CurrentProcess.Id={currentProcess.Id}");
                    Process[] processes = Process.GetProcessesByName(appName);
                    // Returns the first process with the assembly's name whose Id is not this one.
                    // Null comes back for a first instance, when no such process is found, or
                    // after a logged exception.
                    foreach (Process process in processes)
                    {
                        Logger.Instance.Debug(ClassName, nameof(GetRunningInstance), $"process.Id={process.Id}");
                        if (process.Id != currentProcess.Id)
                            return process;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(GetRunningInstance), "Failed for {0}", ex.Message);
            }
            return null;
        }

        public static void HandleRunningInstance(Process instance, string commandLineArg)
        {
            IntPtr hWnd = NativeHelper.FindWindow(null, @"VoiceHelper");
            NativeHelper.GetWindowThreadProcessId(hWnd, out int processId);
            // The argument is sent only if the window titled VoiceHelper belongs to the process
            // found earlier, and is dropped otherwise. On the receiving side,
            // MainWindow.WindowProc passes the text to HandleCommandLineArgs.
            if (processId == instance.Id)
            {
                NativeHelper.SendMessage(hWnd.ToInt32(), commandLineArg);
            }
        }
        #endregion

        #region Helper Methods
        private static string GetCommandLineArgs(string[] args)
        {
            Logger.Instance.Info(ClassName, nameof(GetCommandLineArgs), "Begin");
            try
            {
                var commandLineArgs = Environment.GetCommandLineArgs();
                if (commandLineArgs != null)
                {
                    // Element 0 is normally the program path. The loop returns the first element
                    // holding either marker, so with both present only the earlier one is used.
                    for (int i = 0; i < commandLineArgs.Length; i++)
                    {
                        if (commandLineArgs[i].Contains("lvh:showtoast") || commandLineArgs[i].Contains("lvh:launchuwp"))
                        {
                            Logger.Instance.Info(ClassName, nameof(GetCommandLineArgs), "End and return {0}", commandLineArgs[i]);
                            return commandLineArgs[i];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Info(ClassName, nameof(GetCommandLineArgs), "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info(ClassName, nameof(GetCommandLineArgs), "End and return null");
            return null;
        }
        #endregion

    }

    class App : Application
    {
        #region Fields

        const string ClassName = nameof(App);

        string _commandLineArg;
        #endregion

        #region Constructor

        public App(string args)
        {
            _commandLineArg = args;
           
        }
        #endregion
        #region Override Methods

        protected override void OnStartup(StartupEventArgs e)
        {          
            // The window gets the argument captured by the constructor and becomes
            // Application.MainWindow before it is shown.
            MainWindow window = new MainWindow(_commandLineArg);
            MainWindow = window;
            window.Show();
            base.OnStartup(e);
        }
        #endregion
    }
}
