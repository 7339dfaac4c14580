/*
 * Runs the subtitle app through SingleInstanceApplicationWrapper on an STA thread. On startup,
 * SubtitleApp logs, applies the client culture and initializes client configuration before it
 * builds and shows the subtitle main window. It sets exit code 1 when it ends.
 */
using System;
using System.Windows;
using Evritra.Voice.Common;
using VoiceAssistantSubtitle.Views;

namespace VoiceAssistantSubtitle
{

    /// <summary>
    /// 启动类
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// WPF requires a single-threaded apartment thread, so Main keeps this attribute.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            new SingleInstanceApplicationWrapper().Run(args);
        }
    }

    public class SubtitleApp : Application
    {
        /// <summary>
        /// Log对象
        /// </summary>
        public static string ClassName = nameof(SubtitleApp); //输出Log时标记的类名
        /// <summary>
        /// OnStartup
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Logger.Instance.Info(ClassName, "OnStartup", "Begin");
            // Culture and configuration are set before the next lines construct the main window,
            // so both are in place during its construction.
            CultureInfoManager.SetClientCulture(CultureInfoManager.CurrentUICulture);
            ClientConfigManager.Instance.Init();
            MainWindow = new SubtitleMainWindow();
            MainWindow.Show();
            Logger.Instance.Info(ClassName, "OnStartup", "End");
        }

        /// <summary>
        /// OnExit
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            e.ApplicationExitCode = 1;
            base.OnExit(e);
        }
    }

}
